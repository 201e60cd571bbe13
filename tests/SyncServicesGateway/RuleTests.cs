using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyncServicesGateway;
using SyncServicesGateway.Controls;
using Xunit;

namespace Tests.SyncServicesGateway
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests do not run in
    /// parallel with each other.
    /// </summary>
    [Collection("SyncServicesGateway window")]
    public class RuleTests
    {
        [Fact]
        public void ReadOnlyTargetMailslot_LeavesTheRecordInTheSource()
        {
            string source = Slida.NewFolder("src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            Slida.N(inSlot, "100");
            File.WriteAllBytes(outSlot, new byte[0]);
            // The target mailslot exists but cannot be written, so the record must stay in the
            // source rather than be lost.
            File.SetAttributes(outSlot, FileAttributes.ReadOnly);

            Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);

            Assert.Single(Slida.Records(inSlot));
            Assert.Empty(Slida.Records(outSlot));
        }

        [Fact]
        public void ImageRecordOutsideTheGatewayFolders_IsSkipped()
        {
            string source = Slida.NewFolder("gw", "src"), target = Slida.NewFolder("dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            string outside = Path.Combine(source, "..", "outside.jpg");
            File.WriteAllText(outside, "secret");
            // The image path climbs one level above the source folder, to a file outside both
            // gateway folders.
            Slida.M(inSlot, "100", Path.Combine("..", "outside.jpg"));

            Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);

            Assert.Empty(Slida.Records(outSlot));
            // The record leaves the source mailslot, but nothing reaches the target and the
            // outside file is neither moved nor deleted.
            Assert.Empty(Slida.Records(inSlot));
            Assert.True(File.Exists(outside));
            Assert.Single(Directory.GetFiles(target));
        }

        [Fact]
        public void EmptySource_DoesNothing()
        {
            // The target folder is not created here, so the test can check that neither gateway
            // creates it for an empty source.
            string source = Slida.NewFolder("src"), target = Path.Combine(Slida.NewFolder(), "dst");
            string inSlot = Path.Combine(source, "slot.dat"), outSlot = Path.Combine(target, "slot.dat");
            File.WriteAllBytes(inSlot, new byte[0]);

            Slida.Gateway<SLIDAFolderPair>("S", inSlot, outSlot).Contribute(true);
            Slida.Gateway<StandardFolderPair>("T", source, target).Contribute(true);

            Assert.False(Directory.Exists(target));
            Assert.Equal(new[] { inSlot }, Directory.GetFileSystemEntries(source));
        }

        [Fact]
        public void BandwidthStrings_OfThePanel_RoundTripThroughTheGateway()
        {
            ComboBox rates = (ComboBox)StandardGatewayUserControl.Instance.Controls.Find("comboBoxBandwith", true).Single();
            Gateway gateway = new Gateway();
            // The panel offers exactly ten rates.
            Assert.Equal(10, rates.Items.Count);
            foreach (string rate in rates.Items)
            {
                gateway.BytesPerSecond = rate;
                Assert.Equal(rate, gateway.BytesPerSecond);
                // An unrecognised string must leave the previous rate in place.
                gateway.BytesPerSecond = "unknown";
                Assert.Equal(rate, gateway.BytesPerSecond);
            }
        }
    }
}
