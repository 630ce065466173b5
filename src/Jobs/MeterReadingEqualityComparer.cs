using RenleLio.PRIME.DataSync.DTO;

namespace RenleLio.PRIME.DataSync.Jobs;

/// <summary>
/// Treats readings as the same when their ReadingDate matches.
/// </summary>
class MeterReadingEqualityComparer : IEqualityComparer<MeterReading>
{
    public bool Equals(MeterReading? x, MeterReading? y)
    {
        return x.ReadingDate == y.ReadingDate;
    }

    public int GetHashCode(MeterReading obj)
    {
        return $"{obj.MeterId}-{obj.ReadingDate}".GetHashCode();
    }
}
