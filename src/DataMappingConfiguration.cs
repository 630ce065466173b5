/*
 * Maps a meter's serial number key to the meter's Guid in the API.
 */
namespace RenleLio.PRIME.DataSync;

public class DataMappingConfiguration : Dictionary<string,Guid>
{
    public DataMappingConfiguration()
    {
    }
}
