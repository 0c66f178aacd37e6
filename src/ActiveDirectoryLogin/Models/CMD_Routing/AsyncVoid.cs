namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    /// <summary>
    /// The value a void operation returns where a generic result is needed (see
    /// SynchronizationContextUtil.Sync). MVC's own type of this name is internal to MVC.
    /// </summary>
    internal struct AsyncVoid
    {
    }
}
