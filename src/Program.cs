using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using System.Net.Http;
using RenleLio.PRIME.DataSync.Config;
using RenleLio.PRIME.DataSync.Jobs;

namespace RenleLio.PRIME.DataSync
{
    public class Program
    {
        public static void Main(string[] args)
        {         
            // Run blocks until shutdown. Because WaitForJobsToComplete is set, a running job
            // finishes before the host stops.
            CreateHostBuilder(args).Build().Run();
        }

        /// <summary>
        /// args[0] is required and must be the JSON settings path; with no argument it throws. The
        /// file loads after environment variables, so its values win.
        /// </summary>
        public static IConfigurationBuilder ConfigureConfigurationBuilder(string[] args, IConfigurationBuilder? configurationBuilder = null)
        {
            if (configurationBuilder == null)
            {
                configurationBuilder = new ConfigurationBuilder();
            }
            configurationBuilder
                .AddEnvironmentVariables()
                .AddJsonFile(args[0]);
            return configurationBuilder;
        }

        /// <summary>
        /// UseSystemd adds systemd notification and logging when run as a unit. Outside systemd it
        /// does nothing.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .UseSystemd()
            .ConfigureAppConfiguration(builder => ConfigureConfigurationBuilder(args, builder))
            .ConfigureServices((hostContext, services) =>
            {
                services.Configure<List<APIConfiguration>>(hostContext.Configuration.GetSection("APIConfiguration"));
                services.Configure<PRIMEConfiguration>(hostContext.Configuration.GetSection("PRIMEConfiguration"));
                // Each key/value pair in this section becomes a serial-to-meter-id entry. Values
                // must parse as Guids.
                services.Configure<DataMappingConfiguration>(hostContext.Configuration.GetSection("DataMappingConfiguration"));
                // Add the Quartz.NET services and configuration
                services.AddQuartz(q =>
                {
                    // With the in-memory store, scheduler state is lost on restart.
                    q.SchedulerName = "RenleLio Edge Scheduler";
                    // Use a Simple Type Loader
                    q.UseSimpleTypeLoader();

                    // Use an in-memory store
                    q.UseInMemoryStore();

                    // handcrafted version of 'UseTemporaryThreadPool' preset
                    q.UseDefaultThreadPool(tp =>
                    {
                        // At most 10 jobs run at once.
                        tp.MaxConcurrency = 10;
                    });

                    // Schedule the job to run every 15 minutes
                    q.ScheduleJob<CurrentDateJob>(trigger => trigger
                        .WithIdentity("CurrentDateJob_15mins", "EI")
                        .WithCronSchedule("0 2/15 * * * ?") //AT SEC=0, MIN=XX2, Ever15mins per hour, every hour every day of the month every month of the year
                        .StartNow()
                    );
                });

                // Add the Quartz.NET hosted service
                services.AddQuartzHostedService(options =>
                {
                    // When the service stops, wait for the job to complete
                    options.WaitForJobsToComplete = true;
                });
            });
    }
}
