using RenleLio.PRIME.DataSync.DTO;

namespace RenleLio.PRIME.DataSync.Jobs;

/// <summary>
/// Treats readings as the same when their MeterId and ReadingDate match.
/// </summary>
class MeterReadingEqualityComparer : IEqualityComparer<MeterReading>
{
    public bool Equals(MeterReading? x, MeterReading? y)
    {
        return x.MeterId == y.MeterId && x.ReadingDate == y.ReadingDate;
    }

    public int GetHashCode(MeterReading obj)
    {
        return $"{obj.MeterId}-{obj.ReadingDate}".GetHashCode();
    }
}
