/*
 * Turns a stored link-picker property value into Link objects for published content.
 * ConvertDataToSource first reduces the raw value to a JArray, or to null when it is blank, not a
 * JSON array, or unparsable. ConvertSourceToObject then wraps that array in MultiLinks and returns
 * its first link. GetPropertyValueType and ConvertSourceToObject both ask IsMultipleDataType
 * whether several links are allowed, and GetPropertyCacheLevel tells the cache how long each stage
 * may be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using umbraco;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.PropertyEditors;
using Umbraco.Core.Services;
using Wellenix.Models;

using Wellenix.MultiLinkPicker;

namespace Wellenix.LinkPicker
{
    public class LinkPickerValueConverter : PropertyValueConverterBase, IPropertyValueConverterMeta
    {
        private readonly IDataTypeService _dataTypeService;

        public LinkPickerValueConverter(IDataTypeService dataTypeService)
        {
            _dataTypeService = dataTypeService;
        }

        /// <summary>
        /// Takes the data type service from ApplicationContext.Current, so this constructor relies
        /// on that context already being set.
        /// </summary>
        public LinkPickerValueConverter() : this(ApplicationContext.Current.Services.DataTypeService)
        {
        }

        public override bool IsConverter(PublishedPropertyType propertyType)
        {
            return propertyType.PropertyEditorAlias.Equals("LinkPicker");
        }

        public override object ConvertDataToSource(PublishedPropertyType propertyType, object source, bool preview)
        {
            if (string.IsNullOrWhiteSpace(source == null ? null : source.ToString()))
            {
                return null;
            }
            // Only text that starts with '[' after trimming is parsed, so a JSON object or plain
            // text falls through to null; a parse error is logged and also gives null.
            if (source.ToString().Trim().StartsWith("["))
            {
                try
                {
                    return JArray.Parse(source.ToString());
                }
                catch (Exception exception)
                {
                    LogHelper.Error<LinkPickerValueConverter>("Error parsing JSON", exception);
                }
            }
            return null;
        }

        public override object ConvertSourceToObject(PublishedPropertyType propertyType, object source, bool preview)
        {
            // defaults
            int maxNumberOfItems;
            var allowMultiple = IsMultipleDataType(propertyType.DataTypeId, out maxNumberOfItems);

            // A null source gives an empty MultiLinks when multiple links are allowed, otherwise
            // null.
            if (source == null) return allowMultiple ? new MultiLinks() : null;

            var links = new MultiLinks((JArray)source);

            // Casting to IEnumerable<Link> picks the first link, or null when the array is empty.
            return ((IEnumerable<Link>)links).FirstOrDefault();
        }

        public Type GetPropertyValueType(PublishedPropertyType propertyType)
        {
            int maxNumberOfItems;
            var isSingle = !IsMultipleDataType(propertyType.DataTypeId, out maxNumberOfItems);
            return isSingle ? typeof(Link) : typeof(IEnumerable<Link>);
        }

        public PropertyCacheLevel GetPropertyCacheLevel(PublishedPropertyType propertyType, PropertyCacheValue cacheValue)
        {
            switch (cacheValue)
            {
                case PropertyCacheValue.Source:
                    return PropertyCacheLevel.Content;
                case PropertyCacheValue.Object:
                case PropertyCacheValue.XPath:
                    return PropertyCacheLevel.ContentCache;
                default:
                    return PropertyCacheLevel.None;
            }
        }

        /// <summary>
        /// Reports a single-link data type with a zero item limit for every id, so the converter
        /// always runs in single-link mode and GetPropertyValueType gives Link.
        /// </summary>
        private bool IsMultipleDataType(int dataTypeId, out int maxNumberOfItems)
        {
            maxNumberOfItems = 0;
            return false;
        }
    }
}
