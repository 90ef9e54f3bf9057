using System;

namespace DalleRex.CommonData
{
    /// <summary>
    /// The kinds of node in the database tree, ordered from the root down: a node can only hold
    /// kinds that rank past its own, and kinds past Site are data held by a site.
    /// </summary>
    public enum ObjectType
    {
        Database,
        DataBase = Database,
        Group,
        Sub_Group,
        EnterpriseGroup,
        Enterprise,
        Site,
        SetupFile,
        LoggingFunction,
        EventData,
        Log,
        MediaFile
    }
}
