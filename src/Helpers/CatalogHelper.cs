/*
 * Reads uCommerce catalog data by a numeric id passed as a string, and turns a set of products
 * into the distinct options of one filter property. Product lists keep only products shown on the
 * site that have a price, and an empty list comes back as null. Each filter option pairs the raw
 * stored value with a display name. The display name comes from the matching data-type enum's
 * description in the given culture, or is the raw value when there is no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using UCommerce.Api;
using UCommerce.EntitiesV2;

namespace Wellenix.Helpers
{
    public static class CatalogHelper
    {
        /// <summary>
        /// Throws if catalogId is not an integer. CalculatePrice runs once per product with no
        /// catalog, so any product whose calculated YourPrice is null is dropped.
        /// </summary>
        public static ICollection<Product> GetProductsInCatalog(string catalogId)
        {
            int id = int.Parse(catalogId);
            Category cat = CatalogLibrary.GetCategory(id);
            List<Product> productsObject = CatalogLibrary.GetProducts(cat).Where(x => x.DisplayOnSite && CatalogLibrary.CalculatePrice(x, null).YourPrice != null).ToList();
            // Callers must handle null, because an empty result is returned as null rather than as
            // an empty list.
            if (productsObject.Any())
                return productsObject;
            else
                return null;
        }

        public static Category GetCategoryById(string categoryId)
        {
            int id = int.Parse(categoryId);
            return UCommerce.Api.CatalogLibrary.GetCategory(id);
        }

        /// <summary>
        /// filter is both the product property name and the data type definition name used for
        /// display names. The output keeps the order in which values are first seen.
        /// </summary>
        public static List<Dictionary<string, string>> BuildFilterList(List<Product> products, string filter,string CultureCode)
        {
            // Remembers the raw values already emitted, so each value appears only once across all
            // products.
            List<string> uniqueFilters = new List<string>();

            List<Dictionary<string, string>> FilterList = new List<Dictionary<string, string>>();

            //filters
            var dataType = DataType.FirstOrDefault(x => x.DefinitionName == filter);
            // Null when no data type matches; in that case every display name falls back to the
            // raw value.
            var enums = dataType?.DataTypeEnums;

            foreach (Product p in products)
            {
                var prop = p.GetProperty(filter);

                if (prop != null)
                {
                    string value = prop.GetValue()?.ToString() ?? "";

                    // A pipe marks a multi-value property. For example, 'red|blue|' yields the
                    // options red and blue, the empty trailing piece is skipped, and a later
                    // product holding 'blue' adds nothing new.
                    if (value.Contains('|'))
                    {
                        string[] colors = value.Split('|');

                        foreach (string color in colors)
                        {
                            if (!uniqueFilters.Contains(color) && !string.IsNullOrEmpty(color))
                            {
                                // An enum entry matches only when its Value equals the piece
                                // exactly, including case.
                                var enumDescription = enums?.FirstOrDefault(x => x.Value == color);

                                if (enumDescription != null)
                                {
                                    Dictionary<string, string> filters = new Dictionary<string, string>()
                                    {
                                        { "FilterName", color },
                                        { "DisplayName", enumDescription.GetDescription(CultureCode).DisplayName}
                                    };

                                    FilterList.Add(filters);
                                    uniqueFilters.Add(color);
                                }
                                else
                                {
                                    Dictionary<string, string> filters = new Dictionary<string, string>()
                                    {
                                        { "FilterName", color },
                                        { "DisplayName", color}
                                    };

                                    FilterList.Add(filters);
                                    uniqueFilters.Add(color);
                                }
                            }

                        }
                    }
                    else
                    {
                        var enumDescription = enums?.FirstOrDefault(x => x.Value == value);

                        // Empty values and values already seen are skipped, so a product with an
                        // empty property contributes no option.
                        if (!uniqueFilters.Contains(value) && !string.IsNullOrEmpty(value))
                        {
                            if (enumDescription != null)
                            {
                                Dictionary<string, string> filters = new Dictionary<string, string>()
                                {
                                    { "FilterName", value },
                                    { "DisplayName", enumDescription.GetDescription(CultureCode).DisplayName}
                                };

                                FilterList.Add(filters);
                                uniqueFilters.Add(value);
                            }
                            else
                            {
                                Dictionary<string, string> filters = new Dictionary<string, string>()
                                {
                                    { "FilterName", value },
                                    { "DisplayName", value}
                                };

                                FilterList.Add(filters);
                                uniqueFilters.Add(value);
                            }
                        }

                    }
                }
            }

            FilterList = FilterList.Distinct().ToList();

            

            return FilterList;

        }


    }
}
