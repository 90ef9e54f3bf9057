/*
 * Defines the text-matching operations offered for dynamic groups and pairs each with its display
 * name. Each of the five operation types appears twice in the list, once plain and once inverted,
 * giving ten entries. Lookups build the list fresh and match on type and inverse flag, so the
 * translated name never affects identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleRex.DataBaseLibrary.DynamicGroups
{
    public enum OperationType
    {
        Contains,
        StartsWith,
        EndsWith,
        Equals,
        IsEmpty
    };

    public class Operation
    {
        public OperationType OperationType { get; private set; } 
        /// <summary>
        /// When true, the operation is the negated form, for example "does not contain" rather than
        /// "contains".
        /// </summary>
        public bool InverseOperation { get; private set; }
        public string TranslatedName { get; private set; }

        public Operation(OperationType type, bool inverseOperation, string translatedName)
        {
            OperationType = type;
            this.InverseOperation = inverseOperation;
            this.TranslatedName = translatedName;
        }

        public static List<Operation> GetOperations()
        {
            // Builds a new list on every call, so each lookup allocates ten objects; equality
            // uses only type and inverse flag, not the translated name.
            return new List<Operation>
            {
                new Operation(OperationType.Contains, false, DynamicGroupsLanguage.srContains),
                new Operation(OperationType.Contains, true, DynamicGroupsLanguage.srDoesntContain),
                new Operation(OperationType.EndsWith, false, DynamicGroupsLanguage.srEndsWith),
                new Operation(OperationType.EndsWith, true, DynamicGroupsLanguage.srDoesntEndWith),
                new Operation(OperationType.Equals, false, DynamicGroupsLanguage.srEquals),
                new Operation(OperationType.Equals, true, DynamicGroupsLanguage.srNotEquals),
                new Operation(OperationType.StartsWith, false, DynamicGroupsLanguage.srStartsWith),
                new Operation(OperationType.StartsWith, true, DynamicGroupsLanguage.srDoesntStartWith),
                new Operation(OperationType.IsEmpty, false, DynamicGroupsLanguage.srIsEmpty),
                new Operation(OperationType.IsEmpty, true, DynamicGroupsLanguage.srIsntEmpty)
            };
        }

        public static Operation GetOperation(OperationType operationtype, bool Inverse)
        {
            // The list built by GetOperations covers every combination of the five named types and
            // both flags. For any named type the result is non-null.
            return GetOperations().Find(new Predicate<Operation>(op =>
                op.OperationType == operationtype && op.InverseOperation == Inverse
                ));
        }

        public static Operation Parse(string strOperationEnum, bool Inverse)
        {
            // Parsing ignores case, so "contains" and "CONTAINS" both work. An unknown name makes
            // Enum.Parse throw. A numeric string outside the defined values parses but finds no
            // entry, so null is returned.
            return GetOperation((OperationType)Enum.Parse(typeof(OperationType), strOperationEnum, true), Inverse);
        }
      

        public override bool Equals(object obj)
        {
            return obj is Operation && OperationType.Equals(((Operation)obj).OperationType) && ((Operation)obj).InverseOperation == this.InverseOperation;
        }

        public override int GetHashCode()
        {
            // The hash is built from the same two fields as Equals. For example, Contains with the
            // flag set hashes the string "ContainsTrue", which keeps equal operations hashing
            // equally.
            string code = OperationType.ToString() + InverseOperation.ToString();
            return code.GetHashCode();
        }
    }
}
