using System;
using DRAVEVIO.PCM.COUGAR.EventDispatcher;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>005: the event list read from the relay stand-in (relay.map, EventDataLogAddress.xml), and the EVT capability.</summary>
    [Collection("Relay")]
    public class EventDispatcherTests
    {
        /// <summary>An IED of the installed package (Location, AD file) on the relay's serial line, and its dispatcher
        /// as the object type hands it out.</summary>
        private static IPCMEventListDispatcher Dispatcher(RelayFixture relay, out ConPackProject project)
        {
            project = new ConPackProject(new PropertyDescriptorsREM601(), "REM601BAA46AA1NH");
            relay.Configure(project.Ied);
            // Unlike the disturbance-record dispatcher, this one takes its IED in the constructor;
            // the tests still call InitEventListHandling before reading.
            return new EventDispatcher(project.Ied);
        }

        [Fact]
        public void EventListIsReadFromTheRelayWithTextsTypesAndTimes()
        {
            using (RelayFixture relay = new RelayFixture())
            {
                ConPackProject project;
                IPCMEventListDispatcher evt = Dispatcher(relay, out project);
                int capabilities;
                Assert.True(evt.InitEventListHandling(project.Ied, out capabilities));
                Assert.Equal(3, capabilities);

                PCMEventListEntry[] events;
                bool more;
                Assert.True(evt.GetAllEventsFromIED(project.Ied, out events, out more));

                // Slots 3000, 3008, 3024; the all-zero slot 3016 is skipped.
                Assert.Equal(new string[] { "Trip I>", "IRF", "Start I0>" }, Array.ConvertAll(events, e => e.SignalName));
                // The IRF entry is typed internal, while the two protection signals are process
                // events.
                Assert.Equal(new PCMEventType[] { PCMEventType.PCM_EVTTYPE_PROCESSEVENT, PCMEventType.PCM_EVTTYPE_INTERNAL, PCMEventType.PCM_EVTTYPE_PROCESSEVENT },
                    Array.ConvertAll(events, e => e.EventType));
                Assert.Equal(new DateTime[] { new DateTime(2026, 12, 10, 14, 5, 30, 250), new DateTime(2026, 12, 10, 14, 6, 1, 7), new DateTime(2026, 12, 11, 8, 45, 0, 999) },
                    Array.ConvertAll(events, e => e.Timestamp));
                Assert.All(events, e => Assert.Equal(project.Ied.GuidValue, e.IEDGuid));
                // All three events arrive in one call, so no further read is signalled.
                Assert.False(more);
            }
        }

        [Fact]
        public void InitRefusesAnOfflineRelayAndAnIec103Relay()
        {
            using (RelayFixture relay = new RelayFixture("-iec103"))
            {
                ConPackProject project;
                IPCMEventListDispatcher evt = Dispatcher(relay, out project);
                int capabilities;
                // Over IEC 60870-5-103, init returns false and logs the reason rather than
                // throwing. PCMToolMessage.Log is shared and searched with Assert.Contains, so
                // earlier entries in it do not disturb the check.
                Assert.False(evt.InitEventListHandling(project.Ied, out capabilities));
                Assert.Contains(PCMToolMessage.Log, m => m.Message == "Reading the event list is not supported over IEC 60870-5-103");

                // Stopping the same fixture's relay gives a second refusal from the same
                // dispatcher, logged with the offline message.
                relay.Stop();
                Assert.False(evt.InitEventListHandling(project.Ied, out capabilities));
                Assert.Contains(PCMToolMessage.Log, m => m.Message == "Device must be online to read the event list");
            }
        }

        [Fact]
        public void EvtCapabilityHandsOnTheGuiSettings()
        {
            // The capability object is built without an IED or relay, and the settings come
            // straight from it.
            IPCMEVTGUISettings settings = ((IPCMEVTCapability)new EventCapability()).GetEVTGUISettings();
            // The delete-all flag is a nullable bool and is expected to stay null, not false.
            Assert.Equal(new bool?[] { false, null, false }, new bool?[] { settings.EnableCancelButton, settings.EnableDeleteAllBeforeLastRead, settings.IsUserIsAllowedToViewAuditLogEvents });
            Assert.Equal(CyclicEventReadingInterval.NOT, settings.SetCyclicEventReadingInterval);
        }
    }
}
