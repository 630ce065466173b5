using RenleLio.PRIME.DataSync.DTO;

namespace RenleLio.PRIME.DataSync.Tests;

[Collection("api")]
public class RenleLioClientTests(ApiStub api)
{
    private static readonly DateTime Day = new DateTime(2026, 3, 4);

    /// <summary>
    /// Period is the hour plus one: 15 minutes gives 1, and 24*60+15 gives 25. The other fields are
    /// kWh plus 1, 2 and 3, so 1.5 gives 2.5, 3.5 and 4.5.
    /// </summary>
    private static MeterReading Reading(Guid meterId, int minutes, decimal kWh) => new MeterReading
    {
        MeterId = meterId, ReadingDate = Day.AddMinutes(minutes), Period = minutes / 60 + 1, ActiveEnergyExport = kWh,
        ActiveEnergyImport = kWh + 1, ReactiveEnergyExport = kWh + 2, ReactiveEnergyImport = kWh + 3
    };

    [Fact]
    public async Task InsertAndInsertBatchAreReadBackOverTheDay()
    {
        var client = new RenleLioClient(ApiStub.Connection(api.Url));
        var meter = Guid.NewGuid();
        await client.Insert(new MeterReadingInsert(Reading(meter, 15, 1.5m)));
        // The third reading falls at 00:15 on the next day, after the query's end of
        // Day.AddDays(1), so only 1.5 and 2.5 come back, in date order.
        await client.InsertBatch([new MeterReadingInsert(Reading(meter, 30, 2.5m)), new MeterReadingInsert(Reading(meter, 24 * 60 + 15, 9m))]);

        var data = (await client.GetData(meter, Day, Day.AddDays(1)))!;

        Assert.Equal([1.5m, 2.5m], data.Select(d => d.ActiveEnergyExport));
        Assert.Equal((meter, Day.AddMinutes(15), 1, 2.5m, 3.5m, 4.5m),
            (data[0].MeterId, data[0].ReadingDate, data[0].Period, data[0].ActiveEnergyImport, data[0].ReactiveEnergyExport, data[0].ReactiveEnergyImport));
        Assert.All(data, d => Assert.NotEqual(Guid.Empty, d.Id));
    }

    [Fact]
    public async Task UpdateAndUpdateBatchReplaceStoredReadings()
    {
        var client = new RenleLioClient(ApiStub.Connection(api.Url));
        var meter = Guid.NewGuid();
        await client.InsertBatch(new[] { 15, 30, 45 }.Select(m => new MeterReadingInsert(Reading(meter, m, 1m))).ToArray());
        var stored = (await client.GetData(meter, Day, Day.AddDays(1)))!;

        await client.Update(new MeterReadingUpdate(stored[0].Id, Reading(meter, 15, 7m)));
        // Offsets 30 and 45 are under an hour, so ReadingDate.Minute rebuilds the same reading
        // time.
        await client.UpdateBatch(stored.Skip(1).Select(s => new MeterReadingUpdate(s.Id, Reading(meter, s.ReadingDate.Minute, 8m))).ToArray());

        var data = (await client.GetData(meter, Day, Day.AddDays(1)))!;
        Assert.Equal([7m, 8m, 8m], data.Select(d => d.ActiveEnergyExport));
        // The Ids are unchanged and in the same order, which shows that updates replace the stored
        // readings rather than adding new ones.
        Assert.Equal(stored.Select(s => s.Id), data.Select(d => d.Id));
        Assert.All(data, d => Assert.NotNull(d.LastModificationTime));
    }

    [Fact]
    public void WrongCredentialsMakeTheConstructorThrow()
    {
        // The token is fetched inside the constructor, so bad credentials fail before any request
        // is made.
        var ex = Assert.Throws<Exception>(() => new RenleLioClient(ApiStub.Connection(api.Url, "wrong")));
        Assert.Equal("Error obtaining access token", ex.Message);
    }

    [Fact]
    public async Task GetDataIsEmptyForAMeterWithoutReadingsAndNullWhenTheRequestFails()
    {
        var client = new RenleLioClient(ApiStub.Connection(api.Url));
        Assert.Empty((await client.GetData(Guid.NewGuid(), Day, Day.AddDays(1)))!);

        var stopped = ApiStub.Create();
        await stopped.StartAsync();
        var offline = new RenleLioClient(ApiStub.Connection(stopped.Urls.First() + "/"));
        await stopped.StopAsync();
        Assert.Null(await offline.GetData(Guid.NewGuid(), Day, Day.AddDays(1)));
    }
}
