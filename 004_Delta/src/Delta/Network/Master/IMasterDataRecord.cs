/*
 * Contract for a master data record to render itself as a single string.
 */
namespace Delta.Network.Master
{
    public interface IMasterDataRecord
    {
        string RecordString();
    }
}
