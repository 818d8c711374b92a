/*
 * Builds the Examine index rows for products shown on the site, one row per product per Umbraco
 * language. GetAllData loads products whose DisplayOnSite is true and every language, then for
 * each pair fills a dictionary with the localized name, SKU and culture. It adds property values
 * keyed by field name, an underscore and the ISO code, and wraps the dictionary as a "product"
 * node keyed by the product id.
 */
using System.Collections.Generic;
using System.Linq;
using Examine;
using Examine.LuceneEngine;
using UCommerce.EntitiesV2;
using Umbraco.Core;

namespace Wellenix.DataServices
{
    public class ProductDataService : ISimpleDataService
    {
        public IEnumerable<SimpleDataSet> GetAllData(string indexType)
        {
            List<SimpleDataSet> simpleDataSet = new List<SimpleDataSet>();
            List<Product> products = Product.All().Where(x => x.DisplayOnSite).ToList();
            
            IEnumerable<Umbraco.Core.Models.ILanguage> languages = ApplicationContext.Current.Services.LocalizationService.GetAllLanguages();
            // With no products the language loop is skipped and an empty list is returned;
            // otherwise 3 products and 2 languages give 6 rows, each product id appearing twice.
            if (products.Any())
                foreach (var lang in languages)
                {
                    foreach (Product product in products)
                    {

                        var productProperties = new Dictionary<string, string>
                        {
                                { "name", product.GetDescription(lang.IsoCode).DisplayName },
                                { "sku", product.Sku },
                                { "Culture", lang.IsoCode }
                        };

                        //Only index product properties that is ShownOnSite
                        foreach (ProductProperty productProperty in product.ProductProperties)
                        {
                            if (productProperty.ProductDefinitionField.DisplayOnSite)
                            {
                                //Founds some products causing duplicate key exception. Then checking for duplicates
                                if (!productProperties.ContainsKey(productProperty.ProductDefinitionField.Name + "_" + lang.IsoCode))
                                {
                                    // A property whose value is null is stored with a null string
                                    // value.
                                    productProperties.Add(productProperty.ProductDefinitionField.Name + "_" + lang.IsoCode, productProperty.GetValue()?.ToString());
                                }
                            }
                        }

                        // Language-specific properties come second, so a key already filled by the
                        // loop above keeps its earlier value; a field "Color" under "en-US"
                        // becomes key "Color_en-US".
                        foreach (var productProperty in product.GetProperties(lang.IsoCode).ToList())
                        {
                            var definition = productProperty.GetDefinitionField();
                            var value = productProperty.GetValue()?.ToString();
                            if (!productProperties.ContainsKey(definition.Name + "_" + lang.IsoCode))
                            {
                                productProperties.Add(definition.Name + "_" + lang.IsoCode, value);
                            }
                        }
                        simpleDataSet.Add(new SimpleDataSet
                        {
                            NodeDefinition = new IndexedNode { Type = "product", NodeId = product.Id },
                            RowData = productProperties
                        });
                    }
                }
            return simpleDataSet;
        }
    }
}
