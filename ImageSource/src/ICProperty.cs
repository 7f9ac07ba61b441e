/*
 * Wraps one camera property group. It is built either from a device's VCD property item or
 * virtually from an ID, GUID and category, and it exposes its elements as a list that can be
 * extended later.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using BRARERIX.Imaging;

namespace ImageSource
{
    /// <summary>
    /// ImagingSourceの属性部(group)
    /// 例: シャッター, ゲイン, トリガーなど
    /// </summary>
    public class ICProperty : Property, IDisposable
    {
        /// <summary>
        /// Virtual properties built by the second constructor have no Elements until AddElements is
        /// called. Until then Elements is empty.
        /// </summary>
        public ImageSource Source { get; protected set; }
        public PropertyID ID { get; protected set; }
        public IEnumerable<PropertyElement> Elements { get; protected set; }
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
        public string Category { get; private set; }

        /// <summary>
        /// Runs once before any ICProperty is used and points the shared localization manager at
        /// this assembly's resources.
        /// </summary>
        static ICProperty()
        {
            //ローカリゼーション対象のアセンブリを指定
            Util.LocalizationManager.Resource = Localization.ResourceManager;
        }

        public ICProperty(ICImageSource source, VCDPropertyItem item)
        {
            if (item == null) { throw new ArgumentNullException(); }

            Guid = item.ItemGUID;
            Source = source;
            // The indexer throws KeyNotFoundException when the item's GUID is not in PropertyIDs.
            ID = ICPropertyFactory.PropertyIDs[item.ItemGUID];

            Name = PropertyIDExtensions.ToFriendlyString(ID);
            // Category is the key of the first category whose ID list contains this GUID, or null
            // when no category contains it.
            Category = source.IC.VCDPropertyItems.CategoryMap.ItemIDs.FirstOrDefault(i => i.Value.Any(v => v == item.ItemGUID)).Key;

            var elements = new List<ICPropertyElement>();
            foreach (VCDPropertyElement element in item.Elements)
            {
                elements.Add(new ICPropertyElement(this, element));
            }

            Elements = elements;
        }

        /// <summary>
        /// Builds a new list from the current elements plus the given ones and swaps it in, so a
        /// caller already enumerating the old Elements sees no change. Duplicates are not checked.
        /// </summary>
        public void AddElements(List<PropertyElement> elements)
        {
            var newList = Elements.ToList();
            newList.AddRange(elements.ToArray());
            Elements = newList;
        }

        /// <summary>
        /// Returns the first element with the given ID, or null when none matches.
        /// </summary>
        public PropertyElement FindElement(PropertyElementID id)
        {
            return Elements.FirstOrDefault(element => element.ID == id);
        }

        public ICProperty(ICImageSource source, PropertyID id, Guid guid, string category = "Virtual")
        {
            Guid = guid;
            Source = source;
            ID = id;
            Category = category;
            Name = PropertyIDExtensions.ToFriendlyString(ID);
            Elements = new List<PropertyElement>();
        }

        public void Dispose()
        {
        }
    }
}
