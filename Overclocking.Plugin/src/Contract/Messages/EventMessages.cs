/*
 * Defines the plug-in's three event messages. Each passes a fixed topic string to the base
 * constructor, so clients must register for exactly that string, and each carries its payload in a
 * read-only property.
 */
using Intel.IntelConnect.IPC.CommonTypes;
using Overclocking.Plugin.Contract.DataObjects;

namespace Overclocking.Contract.Messages
{
    public class OverclockingEventMessage(AutoOverclockingPageData autoOverclockingPageData)
        : EventMessageHeader("Overclocking.Plugin.OverclockingDataEvent")
    {
        public AutoOverclockingPageData AutoOverclockingPageData { get; } = autoOverclockingPageData;
    }

    public class BenchmarkEventMessage(BenchmarkData benchmarkData)
        : EventMessageHeader("Overclocking.Plugin.BenchmarkingEvent")
    {
        public BenchmarkData BenchmarkData { get; } = benchmarkData;
    }

    public class XtuServiceMonitoringEventMessage(bool isXtuServiceRunning)
        : EventMessageHeader("Overclocking.Plugin.XtuServiceMonitoringEvent")
    {
        public bool IsXtuServiceRunning { get; } = isXtuServiceRunning;
    }
}
