/*
 * Resets static state inside the SharePoint LINQ provider through reflection. It replaces the
 * provider's public static Singleton with a fresh instance, then nulls the private cachedMappings
 * field so later queries rebuild their item mappings.
 */
using System;
using System.Reflection;
using Microsoft.SharePoint.Linq;
 
namespace ShopingCart{
    public static class SharePointless {
        public static void Reset() {
            Assembly asm = Assembly.GetAssembly(typeof(EntityList<>));
            
            Type providerType = asm.GetType("Microsoft.SharePoint.Linq.SPLinqProvider");
            FieldInfo providerField = providerType.GetField("Singleton", BindingFlags.Static | BindingFlags.Public);
 
            // A missing field stops the reset here, before any state has changed.
            if (providerField == null) {
                throw new Exception("Expected field doesn't exist in SPLinqProvider");
            }
 
            providerField.SetValue(null, Activator.CreateInstance(providerType));
 
            Type mappingInfoType = asm.GetType("Microsoft.SharePoint.Linq.SPItemMappingInfo");
            FieldInfo mappingInfoField = mappingInfoType.GetField("cachedMappings", BindingFlags.Static | BindingFlags.NonPublic);
            
            // By this point Singleton has already been replaced, so a throw here leaves the
            // provider new but the mappings cache untouched.
            if (mappingInfoField == null) {
                throw new Exception("Expected field doesn't exist in SPItemMappingInfo");
            }
 
            mappingInfoField.SetValue(null, null);
        }
    }
}
