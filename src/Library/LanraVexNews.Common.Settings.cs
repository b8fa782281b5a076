using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using EvriRen.Modules.LanraVexNews.StringResources;

namespace EvriRen.Modules.LanraVexNews.Common.Settings
{
    public static class CommonSettings
    {
        static CommonSettings()
        {
            // The code binds these items with DataTextField/DataValueField given as hidden strings
            // (4994, 5006): list items answer to those names with their text and value.
            TypeDescriptor.AddProvider(new ListItemFieldNames(TypeDescriptor.GetProvider(typeof(ListItem))), typeof(ListItem));
        }

        /// <summary>
        /// Fills the list with the portal's instances of the module (DNN's Modules table), after the
        /// first item when one is given. Each item's value is where it opens, "TabID|ModuleID". A
        /// filter, when given, is a module id to leave out.
        /// </summary>
        public static void GetNewsModuleInstance(List<ListItem> target, int portalId, object filter, ListItem firstItem)
        {
            if (firstItem != null)
            {
                target.Add(firstItem);
            }
            foreach (DataRow row in DataAccess.ExecuteTable("SELECT ModuleID, TabID, ModuleTitle FROM Modules WHERE PortalID = @PortalID ORDER BY ModuleTitle", "@PortalID", portalId).Rows)
            {
                if (filter == null || Convert.ToString(filter) != row["ModuleID"].ToString())
                {
                    target.Add(new ListItem(row["ModuleTitle"].ToString(), row["TabID"] + "|" + row["ModuleID"]));
                }
            }
        }

        /// <summary>Adds to ListItem's properties the hidden field names 4994 (its Text) and 5006 (its Value).</summary>
        private sealed class ListItemFieldNames : TypeDescriptionProvider
        {
            public ListItemFieldNames(TypeDescriptionProvider parent) : base(parent)
            {
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                return new Descriptor(base.GetTypeDescriptor(objectType, instance));
            }

            private sealed class Descriptor : CustomTypeDescriptor
            {
                public Descriptor(ICustomTypeDescriptor parent) : base(parent)
                {
                }

                public override PropertyDescriptorCollection GetProperties()
                {
                    return GetProperties(null);
                }

                public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
                {
                    PropertyDescriptorCollection properties = base.GetProperties(attributes);
                    List<PropertyDescriptor> all = properties.Cast<PropertyDescriptor>().ToList();
                    all.Add(new Alias(StringLookup.XTeXSOS9RL(4994), properties["Text"]));
                    all.Add(new Alias(StringLookup.XTeXSOS9RL(5006), properties["Value"]));
                    return new PropertyDescriptorCollection(all.ToArray(), true);
                }
            }

            private sealed class Alias : PropertyDescriptor
            {
                private readonly PropertyDescriptor target;

                public Alias(string name, PropertyDescriptor target) : base(name, null)
                {
                    this.target = target;
                }

                public override Type ComponentType { get { return target.ComponentType; } }
                public override bool IsReadOnly { get { return true; } }
                public override Type PropertyType { get { return target.PropertyType; } }
                public override bool CanResetValue(object component) { return false; }
                public override object GetValue(object component) { return target.GetValue(component); }
                public override void ResetValue(object component) { }
                public override void SetValue(object component, object value) { throw new NotSupportedException(); }
                public override bool ShouldSerializeValue(object component) { return false; }
            }
        }
    }
}
