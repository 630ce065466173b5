/*
 * Builds the real host from Program.CreateHostBuilder with a generated settings file, then checks
 * three things: the Quartz schedule it registers, the JSON that CurrentDateJob prints for today's
 * PRIME rows, and the job's failure when the API refuses the token. Each test instance gets its
 * own temp folder, which holds settings.json and prime.db and is deleted in Dispose. MeterA and
 * MeterB are static, so all tests map serials A and B to the same Guids.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Quartz;
using RenleLio.PRIME.DataSync.DTO;
using RenleLio.PRIME.DataSync.Jobs;

namespace RenleLio.PRIME.DataSync.Tests;

/// <summary>
/// The host that Program builds from a settings file in a folder of its own, which is also the
/// content root and holds the PRIME stand-in's SQLite file.
/// </summary>
[Collection("api")]
public class ProgramTests(ApiStub api) : IDisposable
{
    private static readonly Guid MeterA = Guid.NewGuid(), MeterB = Guid.NewGuid();
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Server and Database point at the same dir/prime.db file that Seed writes. The printf in the
    /// query builds the yyyy-MM-dd text that Seed stores, so rows match only when {1}, {2} and {3}
    /// receive year, month and day.
    /// </summary>
    private IHost BuildHost(string password = ApiStub.Password)
    {
        var settings = new
        {
            APIConfiguration = new[] { new { Name = "stub", Environment = "Testing", Connection = ApiStub.Connection(api.Url, password) } },
            PRIMEConfiguration = new
            {
                UserId = "prime", Password = "prime", Server = dir, Database = "prime.db",
                Query = "SELECT READ_DATE, READ_TIME, KWH_EXP, KVARH_EXP, KWH_IMP, KVARH_IMP FROM READINGS " +
                        "WHERE SERIAL_NO = '{0}' AND READ_DATE = printf('%04d-%02d-%02d', {1}, {2}, {3})"
            },
            DataMappingConfiguration = new Dictionary<string, Guid> { ["A"] = MeterA, ["B"] = MeterB }
        };
        File.WriteAllText(Path.Combine(dir, "settings.json"), JsonConvert.SerializeObject(settings));
        return Program.CreateHostBuilder(["settings.json", "--contentRoot=" + dir]).Build();
    }

    /// <summary>
    /// Creates the table on every call, so a second call in the same test folder would fail. The
    /// other three columns are derived from the export kWh: kWh 5 gives 5.25 kVArh export, 5.5 kWh
    /// import and 5.75 kVArh import.
    /// </summary>
    private void Seed(params (string Serial, DateTime Date, string Time, double KWhExport)[] rows)
    {
        using var con = new SqliteConnection($"Data Source={Path.Combine(dir, "prime.db")}");
        con.Open();
        var cmd = con.CreateCommand();
        cmd.CommandText = "CREATE TABLE READINGS (SERIAL_NO TEXT, READ_DATE TEXT, READ_TIME TEXT, KWH_EXP REAL, KVARH_EXP REAL, KWH_IMP REAL, KVARH_IMP REAL)";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "INSERT INTO READINGS VALUES ($serial, $date, $time, $kWh, $kWh + 0.25, $kWh + 0.5, $kWh + 0.75)";
        foreach (var row in rows)
        {
            // The single command is reused for every row, so the previous row's parameters must be
            // cleared first.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("$serial", row.Serial);
            cmd.Parameters.AddWithValue("$date", row.Date.ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("$time", row.Time);
            cmd.Parameters.AddWithValue("$kWh", row.KWhExport);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Runs the job directly from the host's services rather than through Quartz, with a null
    /// context, and captures what it writes to the console. The finally block restores the console
    /// even when the job throws, as it does in the token test.
    /// </summary>
    private static async Task<string> RunJob(IHost host)
    {
        var job = ActivatorUtilities.CreateInstance<CurrentDateJob>(host.Services);
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            await job.Execute(null!);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public async Task HostSchedulesCurrentDateJobAtMinutes2_17_32_47()
    {
        using var host = BuildHost();
        await host.StartAsync();
        var scheduler = await host.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        var trigger = (ICronTrigger)(await scheduler.GetTrigger(new TriggerKey("CurrentDateJob_15mins", "EI")))!;
        // The hosted service starts the scheduler once the application has started.
        for (var i = 0; !scheduler.IsStarted && i < 50; i++)
            await Task.Delay(100);

        Assert.Equal("RenleLio Edge Scheduler", scheduler.SchedulerName);
        Assert.True(scheduler.IsStarted);
        // Fires at second 0 of minute 2 and every 15 minutes after that: 2, 17, 32 and 47 of each
        // hour.
        Assert.Equal("0 2/15 * * * ?", trigger.CronExpressionString);
        // Quartz evaluates cron in local time by default, so the UTC fire time is converted to
        // local before its minute is checked.
        Assert.Contains(trigger.GetNextFireTimeUtc()!.Value.ToLocalTime().Minute, new[] { 2, 17, 32, 47 });
        Assert.Equal(typeof(CurrentDateJob), (await scheduler.GetJobDetail(trigger.JobKey))!.JobType);
        await host.StopAsync();
    }

    [Fact]
    public async Task JobPrintsTodaysReadingsOfEachMappedMeterAsJson()
    {
        var today = DateTime.Now.Date;
        // Serial A has two valid rows for today, one with the invalid time 25:99 and one from
        // yesterday. Serial B has a single row at noon.
        Seed(("A", today, "00:15", 1), ("A", today, "23:45", 2), ("A", today, "25:99", 3), ("A", today.AddDays(-1), "00:30", 4),
            ("B", today, "12:00", 5));

        // Only lines starting with '[' are taken as JSON, one array per mapped meter; any other
        // console output is ignored.
        var printed = (await RunJob(BuildHost())).Split('\n').Where(l => l.StartsWith('['))
            .Select(l => JsonConvert.DeserializeObject<List<MeterReading>>(l)!).ToList();

        Assert.Equal(2, printed.Count);
        // Only A's two valid rows are expected, so the 25:99 row and yesterday's row must be left
        // out. Period is the hour plus one: 00:15 gives 1 and 23:45 gives 24.
        Assert.Equal([(MeterA, today.AddMinutes(15), 1, 1m), (MeterA, today.AddMinutes(23 * 60 + 45), 24, 2m)],
            printed[0].Select(r => (r.MeterId, r.ReadingDate, r.Period, r.ActiveEnergyExport)));
        var b = Assert.Single(printed[1]);
        // Noon gives period 13, and the 0.25, 0.5 and 0.75 offsets from Seed come back in the
        // DTO's import and export fields.
        Assert.Equal((MeterB, 13, 5m, 5.25m, 5.5m, 5.75m),
            (b.MeterId, b.Period, b.ActiveEnergyExport, b.ReactiveEnergyExport, b.ActiveEnergyImport, b.ReactiveEnergyImport));
    }

    [Fact]
    public async Task JobThrowsWhenTheApiRefusesTheTokenBeforeOpeningPrime()
    {
        var ex = await Assert.ThrowsAsync<Exception>(() => RunJob(BuildHost("wrong")));

        Assert.Equal("Error obtaining access token", ex.Message);
        // With Microsoft.Data.Sqlite's default mode, opening a connection creates the file, so a
        // missing prime.db shows the job stopped before it connected to PRIME.
        Assert.False(File.Exists(Path.Combine(dir, "prime.db")));
    }
}
