/*
 * Represents one element of a property, such as its value or auto setting, together with the
 * interfaces that control it. The device-backed constructor resolves the element ID from its GUID
 * and picks a localized name. It then builds one concrete interface for each known interface kind
 * that the VCD element offers, sorted by ID. The second constructor takes a ready-made interface
 * list, for virtual elements.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BRARERIX.Imaging;
using Util;

namespace ImageSource
{
    public class ICPropertyElement : PropertyElement
    {
        public Property Property { get; private set; }
        public PropertyElementID ID { get; private set; }
        public IEnumerable<PropertyInterface> Interfaces { get; private set; }
        public string Name { get; internal set; }
        public Guid Guid { get; private set; }

        /// <summary>
        /// Maps each interface kind to the class created for it. A kind listed in InterfaceIDs but
        /// missing here makes the constructor throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<PropertyInterfaceID, Type> IDMap = new Dictionary<PropertyInterfaceID, Type>() {
            { PropertyInterfaceID.AbsoluteValue, typeof(ICAbsoluteValueInterface) },
            { PropertyInterfaceID.Button, typeof(ICButtonInterface) },
            { PropertyInterfaceID.MapStrings, typeof(ICListInterface) },
            { PropertyInterfaceID.Range, typeof(ICRangeInterface) },
            { PropertyInterfaceID.Switch, typeof(ICSwitchInterface) }
        };
        #region static methods
        private static PropertyInterface CreateItf(ICPropertyElement elem, Type type, PropertyInterfaceID id, VCDPropertyInterface vcdItf)
        {
            return Activator.CreateInstance(type, elem, id, vcdItf) as ICPropertyInterface;
        }

        /// <summary>
        /// DBに登録してあるエレメント名をキーにローカリゼーション用文字列を取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetElementName(string key)
        {
            // For example, the name "Auto Reference" becomes the key
            // PropertyElementIDStr_Auto_Reference. A missing resource yields null, which the
            // constructor treats as no name.
            var jname = key.Replace('-', '_');
            jname = jname.Replace(' ', '_');
            return Localization.ResourceManager.GetString("PropertyElementIDStr_" + jname);
        }
        #endregion
        public ICPropertyElement(Property property, VCDPropertyElement element)
        {
            // A GUID unknown to ElementIDs falls back to Unknown instead of throwing.
            if (ICPropertyFactory.ElementIDs.ContainsKey(element.ElementGUID))
            {
                ID = ICPropertyFactory.ElementIDs[element.ElementGUID];
            }
            else
            {
                ID = PropertyElementID.Unknown;
            }

            //名前は
            //ローカライズ用ファイルにエレメント名を日本語でキーにして日本語で入ってなければ、
            //プロパティIDのToFriendlyStringで得られた名前を
            //そこにも記述してなければ、DBに記述してある名前
            //の順でリストをたどっていく
            Name = GetElementName(element.Name);
                                            
            if (string.IsNullOrEmpty(Name))
            {
                Name = PropertyElementIDExtensions.ToFriendlyString(ID);
                if (string.IsNullOrEmpty(Name))
                {
                    Name = element.Name;   
                }
            }
                
            this.Property = property;
            this.Guid = element.ElementGUID;
            // Activator chooses the constructor by the runtime type of the VCD interface that was
            // found. For example, a Range entry needs a VCDRangeProperty argument to match
            // ICRangeInterface's constructor.
            this.Interfaces = ICPropertyFactory.InterfaceIDs.Where(keyValue => element.FindInterface(keyValue.Key) != null)
                                                            .Select(keyValue => (ICPropertyInterface)Activator.CreateInstance(IDMap[keyValue.Value], this, keyValue.Value, element.FindInterface(keyValue.Key))).ToList();
            (this.Interfaces as List<ICPropertyInterface>).Sort((a, b) => (int)a.ID - (int)b.ID);
        }

        /// <summary>
        /// Used for virtual elements. The list is stored by reference, so items added to it later
        /// become part of Interfaces. Name is the enum member name unless it is set afterwards.
        /// </summary>
        public ICPropertyElement(Property property, PropertyElementID id, IEnumerable<PropertyInterface> interfaces, Guid guid)
        {
            Guid = guid;
            this.Property = property;
            this.ID = id;
            this.Name = id.ToString();
            this.Interfaces = interfaces;
        }

    }
}
