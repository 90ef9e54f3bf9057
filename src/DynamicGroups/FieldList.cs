/*
 * Defines the site properties a dynamic group can filter on. GetFields pairs each of the five
 * field types with its display name, and GetField and Parse look entries up by type alone.
 */
using System;
using System.Collections.Generic;

namespace DalleRex.DataBaseLibrary.DynamicGroups
{
    public enum FieldType
    {
        SiteName,
        SiteID,
        LoggerType,
        PhoneNumber,
        SerialNumber,
    };

    public class Field
    {
        public FieldType FieldType { get; private set; } 
        public string TranslatedName { get; private set; }


        public Field(FieldType type, string translatedName)
        {
            FieldType = type;
            TranslatedName = translatedName;
        }

        public override bool Equals(object obj)
        {
            // Equality ignores TranslatedName, so fields with the same type are equal whatever
            // language produced them.
            return obj is Field && FieldType.Equals(((Field)obj).FieldType);
        }

        public override int GetHashCode()
        {
            return FieldType.ToString().GetHashCode();
        }

        public static List<Field> GetFields( )
        {         
            // Callers see fields in this list order, not enum declaration order; a new FieldType
            // also needs an entry here for GetField to return it.
            return new List<Field>
            {
                new Field(FieldType.LoggerType, DynamicGroupsLanguage.srLoggerType),
                new Field(FieldType.PhoneNumber, DynamicGroupsLanguage.srPhoneNumber),
                new Field(FieldType.SerialNumber, DynamicGroupsLanguage.srSerialNumber),
                new Field(FieldType.SiteID, DynamicGroupsLanguage.srSiteID),
                new Field(FieldType.SiteName, DynamicGroupsLanguage.srSiteName)
            };            
        }

        public static Field GetField (FieldType fieldtype)
        {
            return GetFields().Find(new Predicate<Field>(field =>
                field.FieldType == fieldtype
                ));
        }

        public static Field Parse(string strFieldEnum)
        {
            // Parsing ignores case. An unknown name throws, and a numeric string outside the
            // defined values yields null from GetField.
            return GetField((FieldType)Enum.Parse(typeof(FieldType), strFieldEnum, true));
        }
    }
}
