namespace ZenriRo.MPShooter
{
    /// <summary>
    /// A config that can tell whether its loaded values are usable; GameConfigs.Load drops those that are not.
    /// </summary>
    public interface IValidateCfg
    {
        bool isValid { get; }
    }
}
