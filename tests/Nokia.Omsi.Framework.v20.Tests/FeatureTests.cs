/*
 * Runs the module's phone feature classes end to end against the NslStandIn that StandInFixture
 * starts. Each test logs in through the fixture's Login and picks connections by id, usually "A".
 * Disposing the Session logs out and disposes the framework. The tests drive PhoneInfo, usage,
 * self test, settings, backup and restore, and firmware update and refurbish, through both
 * synchronous and Begin/End calls. Tests that check the brightness first write a known value, so
 * they do not depend on what earlier tests left in the NslStandIn. The helpers at the end write
 * and read that one setting as XML.
 */
namespace Nokia.Omsi.Framework.v20.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using Nokia.Omsi.Data;
    using Nokia.Omsi.Module.v20;
    using Xunit;

    /// <summary>
    /// Joins the xUnit collection defined by StandInCollection, so the one shared StandInFixture is
    /// injected and these tests do not run in parallel with the other classes in that collection.
    /// </summary>
    [Collection("NSL stand-in")]
    public class FeatureTests
    {
        private readonly StandInFixture standIn;

        public FeatureTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void PhoneInfoReadsThePhoneWithItsUpdateInformation()
        {
            using (Session session = this.standIn.Login())
            {
                // Passing true also asks for update information, and the phone on connection "A"
                // has firmware on offer.
                PhoneInformationResult result = new PhoneInfo(session.Module, session.Connection("A")).Read(true);

                Assert.Equal("Nokia E7-00", result.PhoneInformation.ModelName);
                Assert.Equal("111", result.PhoneInformation.PhoneId.ImeiNumber);
                Assert.Equal("S1", result.PhoneInformation.SerialNumber);
                Assert.Equal(new[] { "Display" }, result.PhoneInformation.PartialBackupOptions.Select(option => option.OptionId));
                Assert.Equal(new[] { "fw-1", "fw-2" }, result.UpdateInformation.FirmwareVersions.Select(version => version.FirmwareVersionID));
                // The default is the second of the two offered versions, not the first.
                Assert.Equal("fw-2", result.UpdateInformation.DefaultFirmwareVersion.FirmwareVersionID);

                // The phone on "B" has no firmware on offer. Read(true) therefore throws
                // FirmwareNotFoundException, while Read(false) on the same object still returns
                // the phone information.
                PhoneInfo withoutFirmware = new PhoneInfo(session.Module, session.Connection("B"));
                Assert.Throws<FirmwareNotFoundException>(() => withoutFirmware.Read(true));
                Assert.Equal("Nokia 6300", withoutFirmware.Read(false).PhoneInformation.ModelName);
            }
        }

        [Fact]
        public void RecoveryUsageAndSelfTestReadThePhone()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                // UsageInformation needs a PhoneIdentifier, which Session.PhoneId gets through a
                // PhoneInfo read without update information.
                PhoneIdentifier phoneId = session.PhoneId(connection);

                UpdateInformation recovery = new RecoveryUpdateInformation(session.Module, connection).Read();
                Assert.Equal(new[] { "1.0", "2.0" }, recovery.FirmwareVersions.Select(version => version.Version));

                UsageInfoResult usage = new UsageInformation(session.Module, connection, phoneId).Read();
                Assert.Equal(42, usage.TalkTime);
                Assert.Equal(4200, usage.OperationTime);

                PhoneSelfTest selfTest = new PhoneSelfTest(session.Module, connection);
                List<string> activities = new List<string>();
                // Subscribed before Run. The count is checked right after Run returns, so the test
                // relies on both progress reports being raised before Run returns.
                selfTest.ProgressEvent += (sender, e) => activities.Add(e.ProgressReport.ActivityName);
                PhoneSelfTestResult result = selfTest.Run();
                Assert.Equal(1, result.TestResult);
                // FullResult holds UTF-8 XML bytes whose item elements each carry a result
                // attribute.
                Assert.Equal(new[] { "passed", "failed" }, XElement.Parse(Encoding.UTF8.GetString(result.FullResult)).Elements("item").Select(item => (string)item.Attribute("result")));
                Assert.Equal(2, activities.Count);
            }
        }

        [Fact]
        public void SettingsAreListedReadAndWritten()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                Settings settings = new Settings(session.Module, connection, session.PhoneId(connection));

                SupportedSettingsResult supported = settings.GetSupportedSettings(false);
                // The settings definition is UTF-8 XML, and its category elements are expected in
                // this order.
                Assert.Equal(new[] { "Display", "Tones" }, XElement.Parse(Encoding.UTF8.GetString(supported.SettingsDefinition)).Elements("category").Select(category => (string)category.Attribute("name")));
                Assert.Empty(supported.DefaultSettings);

                SetBrightness(settings, "30");
                Assert.Equal("30", Brightness(settings));
                // A category the phone does not know fails the whole call with ActionFailed rather
                // than giving an empty result.
                Assert.Throws<ActionFailed>(() => settings.GetSettings(new[] { "Unknown" }));
            }
        }

        [Fact]
        public void RestoreBringsBackTheBackedUpSettingsAfterTheUserAnswers()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                PhoneIdentifier phoneId = session.PhoneId(connection);
                Settings settings = new Settings(session.Module, connection, phoneId);
                BackupRestore backupRestore = new BackupRestore(session.Module, connection, phoneId);
                // The handlers run in subscription order on every raise. The first records the
                // interaction and the second answers it with choice 0, which lets the action go
                // ahead.
                List<UserInteraction> asked = new List<UserInteraction>();
                backupRestore.UserInteractionEvent += (sender, e) => asked.Add(e.UserInteraction);
                backupRestore.UserInteractionEvent += (sender, e) => e.ChoiceIdResult = 0;

                // Brightness is 10 when the backup is taken and 90 afterwards, so reading 10 at
                // the end shows that the restore wrote the backed-up value.
                SetBrightness(settings, "10");
                BackupUserDataResult backup = backupRestore.BackupUserData(false, new[] { "Display", "Contacts" });
                SetBrightness(settings, "90");
                // No callback is given, so the wait handle is the only signal. The 10-second bound
                // makes a hung restore fail the test instead of blocking it.
                IAsyncResult restoring = backupRestore.BeginRestoreUserData(backup.BackupId, KeepBackupData.Delete, null, null);
                Assert.True(restoring.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
                RestoreUserDataResult restore = backupRestore.EndRestoreUserData(restoring);

                // "Contacts" was requested but comes back as failed, while "Display" was backed
                // up.
                Assert.Equal(new[] { "Contacts" }, backup.FailedSettings);
                Assert.Empty(restore.FailedSettings);
                Assert.Equal("10", Brightness(settings));
                // Exactly one interaction was raised during the restore, and it offered the Ok
                // choice set.
                Assert.Equal(ChoiceSet.Ok, asked.Single().ChoiceSet);
                // The first restore used KeepBackupData.Delete, which removed the backup, so a
                // second restore of the same id fails with a nonzero ResultCode.
                ActionFailed failure = Assert.Throws<ActionFailed>(() => backupRestore.RestoreUserData(backup.BackupId, KeepBackupData.Keep));
                Assert.NotEqual(0, failure.ResultCode);
            }
        }

        [Fact]
        public void UnansweredUserInteractionEndsTheRestoreInAnExceptionNamingTheDialog()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                BackupRestore backupRestore = new BackupRestore(session.Module, connection, session.PhoneId(connection));
                // The backup serves only to get an id to restore.
                string backupId = backupRestore.BackupUserData(true, new string[0]).BackupId;
                // Set after the backup and with no UserInteractionEvent handler, so only the
                // restore's interaction goes unanswered.
                session.Module.TreatUserInteractionsAsException = true;

                Exception exception = Assert.ThrowsAny<Exception>(() => backupRestore.RestoreUserData(backupId, KeepBackupData.Delete));

                // The unanswered dialog surfaces as an exception other than ActionFailed, and its
                // message carries the dialog's description.
                Assert.IsNotType<ActionFailed>(exception);
                Assert.Contains("Restore user data", exception.Message);
            }
        }

        [Fact]
        public void UpdateChangesTheFirmwareRefurbishResetsTheSettingsAndCancelFails()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                PhoneIdentifier phoneId = session.PhoneId(connection);
                UpdatePhone updatePhone = new UpdatePhone(session.Module, connection, phoneId);
                // The lambda captures the local, so assigning answer later changes the reply for
                // later calls. Answer 1 declines the update, and ActionFailed follows with the
                // firmware unchanged.
                int answer = 1;
                updatePhone.UserInteractionEvent += (sender, e) => e.ChoiceIdResult = answer;
                List<string> activities = new List<string>();
                updatePhone.ProgressEvent += (sender, e) => activities.Add(e.ProgressReport.ActivityName);
                // The offered list and the current firmware come from two reads. The update target
                // is the first offered version that differs from the current one.
                UpdateInformation offered = new PhoneInfo(session.Module, connection).Read(true).UpdateInformation;
                string current = new PhoneInfo(session.Module, connection).Read(false).PhoneInformation.FirmwareVersion.FirmwareVersionID;
                FirmwareVersion other = offered.FirmwareVersions.First(version => version.FirmwareVersionID != current);

                Assert.Throws<ActionFailed>(() => updatePhone.Update(other));
                Assert.Equal(current, FirmwareOf(session, connection));

                // Answer 0 accepts, so the same Update call now changes the firmware and reports
                // progress.
                answer = 0;
                updatePhone.Update(other);
                Assert.Equal(other.FirmwareVersionID, FirmwareOf(session, connection));
                Assert.NotEmpty(activities);

                Settings settings = new Settings(session.Module, connection, phoneId);
                SetBrightness(settings, "20");
                // Refurbishing back to the current firmware also resets the settings. Brightness
                // returns to 50 even though 20 was just written.
                updatePhone.Refurbish(offered.FirmwareVersions.First(version => version.FirmwareVersionID == current));
                Assert.Equal(current, FirmwareOf(session, connection));
                Assert.Equal("50", Brightness(settings));
            }
        }

        [Fact]
        public void AsynchronousReadCallsBackWithTheResult()
        {
            using (Session session = this.standIn.Login())
            {
                Connection connection = session.Connection("A");
                UsageInformation usage = new UsageInformation(session.Module, connection, session.PhoneId(connection));
                UsageInfoResult result = null;
                // EndRead runs in the callback on another thread, so the test blocks on this event
                // for up to 10 seconds before checking the result.
                ManualResetEvent called = new ManualResetEvent(false);

                // The "state" object passed here must come back unchanged as AsyncState.
                IAsyncResult asyncResult = usage.BeginRead(
                    ar =>
                    {
                        result = usage.EndRead(ar);
                        called.Set();
                    },
                    "state");

                Assert.True(called.WaitOne(TimeSpan.FromSeconds(10)));
                Assert.Equal("state", asyncResult.AsyncState);
                Assert.Equal(42, result.TalkTime);
            }
        }

        /// <summary>
        /// Builds a new PhoneInfo for each read, so the firmware reported is the one after the
        /// latest update.
        /// </summary>
        private static string FirmwareOf(Session session, Connection connection)
        {
            return new PhoneInfo(session.Module, connection).Read(false).PhoneInformation.FirmwareVersion.FirmwareVersionID;
        }

        private static void SetBrightness(Settings settings, string value)
        {
            XmlDocument document = new XmlDocument();
            // Writes only the Display category's Brightness setting, leaving the other settings
            // out of the document.
            document.LoadXml("<settings><category name=\"Display\"><setting name=\"Brightness\" value=\"" + value + "\" /></category></settings>");
            settings.SetSettings(document);
        }

        private static string Brightness(Settings settings)
        {
            // Reads the Display category back as UTF-8 XML. Single throws unless exactly one
            // Brightness setting is present.
            byte[] values = settings.GetSettings(new[] { "Display" }).SettingsValues;
            return XElement.Parse(Encoding.UTF8.GetString(values)).Descendants("setting").Where(setting => (string)setting.Attribute("name") == "Brightness").Select(setting => (string)setting.Attribute("value")).Single();
        }
    }
}
