namespace IwSdk.Common.Constant
{
    /// <summary>
    /// What a created object's child synchronises: only its state, or its state and its holder.
    /// </summary>
    public enum IW_GimmickSynchroType
    {
        SYNCHRONIZER,
        HOLDER,
    }
}
