namespace DalleRex.DataBaseLibrary.DynamicGroups
{
    /// <summary>
    /// How a statement joins the one before it.
    /// </summary>
    public enum BasicOperationType
    {
        None,
        And,
        Or
    }
}
