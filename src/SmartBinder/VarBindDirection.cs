namespace SmartBinder
{
    /// <summary>
    /// Write copies the model member to the view member, Read copies the view member to the model.
    /// </summary>
    public enum VarBindDirection
    {
        Write,
        Read
    }
}
