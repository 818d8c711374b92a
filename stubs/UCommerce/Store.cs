// Stand-in for the uCommerce e-commerce platform inside the host CMS: its entities live in an
// in-memory store loaded from stubs/data/commerce.json; orders and reviews made at run time are
// kept there too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UCommerce.EntitiesV2
{
    public static class CommerceStore
    {
        private static readonly Dictionary<Type, IList> Tables = new Dictionary<Type, IList>();

        internal static List<T> Table<T>()
        {
            lock (Tables)
            {
                IList table;
                if (!Tables.TryGetValue(typeof(T), out table)) Tables[typeof(T)] = table = new List<T>();
                return (List<T>)table;
            }
        }

        public static void Load(string file)
        {
            var data = JObject.Parse(File.ReadAllText(file));
            Fill<Currency>(data, "Currencies");
            Fill<PriceGroup>(data, "PriceGroups");
            Fill<Country>(data, "Countries");
            Fill<ProductCatalogGroup>(data, "CatalogGroups");
            Fill<ProductCatalog>(data, "Catalogs");
            Fill<ProductDefinitionField>(data, "DefinitionFields");
            Fill<DataType>(data, "DataTypes");
            Fill<Product>(data, "Products");
            Fill<Category>(data, "Categories");
            Fill<ShippingMethod>(data, "ShippingMethods");
            Fill<PaymentMethod>(data, "PaymentMethods");
            Fill<PaymentStatus>(data, "PaymentStatuses");
            Fill<ProductReviewStatus>(data, "ProductReviewStatuses");
            Fill<Campaign>(data, "Campaigns");
            Table<ProductReview>().Clear();
            foreach (var item in data["Reviews"])
            {
                var product = Product.Get((int)item["ProductId"]);
                var review = new ProductReview
                {
                    Id = (int)item["Id"],
                    Product = product,
                    ProductReviewStatus = ProductReviewStatus.SingleOrDefault(s => s.Name == (string)item["Status"]),
                    Rating = (int?)item["Rating"],
                    ReviewHeadline = (string)item["ReviewHeadline"],
                    CreatedOn = DateTime.Now
                };
                product.AddProductReview(review);
                Table<ProductReview>().Add(review);
            }
        }

        private static void Fill<T>(JObject data, string name)
        {
            var table = Table<T>();
            table.Clear();
            table.AddRange(data[name].ToObject<List<T>>());
        }
    }

    /// <summary>The static queries every entity has, over its table in the store.</summary>
    public abstract class Entity<T> where T : Entity<T>
    {
        public int Id { get; set; }

        /// <summary>
        /// Copies the in-memory table under its lock and returns the list, so every query after it
        /// runs in memory, whereas uCommerce's All returns a query against its database.
        /// </summary>
        public static IList<T> All()
        {
            var table = CommerceStore.Table<T>();
            lock (table) return table.ToList();
        }

        public static T Get(object id) { return All().FirstOrDefault(x => x.Id == Convert.ToInt32(id)); }
        public static T FirstOrDefault(Func<T, bool> predicate) { return All().FirstOrDefault(predicate); }
        public static T SingleOrDefault(Func<T, bool> predicate) { return All().SingleOrDefault(predicate); }
        public static IList<T> Find(Func<T, bool> predicate) { return All().Where(predicate).ToList(); }

        /// <summary>Keeps a new entity in the store, giving it the next id.</summary>
        public virtual void Save()
        {
            // Adds only an entity not yet in the table, numbered one past the highest id, whereas
            // uCommerce writes the entity, new or changed, to its database.
            var table = CommerceStore.Table<T>();
            lock (table)
            {
                if (table.Contains((T)this)) return;
                Id = table.Count == 0 ? 1 : table.Max(x => x.Id) + 1;
                table.Add((T)this);
            }
        }
    }

    public interface IContainsNHibernateMappingsTag
    {
    }
}
