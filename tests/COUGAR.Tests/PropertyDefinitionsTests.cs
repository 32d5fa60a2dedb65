/*
 * Checks, through the IPropertyDescriptor interface, the REM601 descriptor's type name, default
 * revision, order code and IED versions, product types, baud rate constant and data version
 * mapping.
 */
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>012: the product descriptor that the object type hands out (IPropertyDescriptorBroker.GetDescriptor).</summary>
    public class PropertyDefinitionsTests
    {
        [Fact]
        public void DescriptorGivesTheVersionsOfTheLatestRevision()
        {
            IPropertyDescriptor d = new PropertyDescriptorsREM601();

            Assert.Equal("REM601", d.IedTypeName);
            Assert.Equal(PropertyDescriptorsREM601.REM601Revision.A, d.GetDefaultRevision());
            // Feeds the default revision back in, so the expected "XA" belongs to revision A.
            Assert.Equal("XA", d.GetOrderCodeVersion(d.GetDefaultRevision()));
            // Takes the revision as the string "A" rather than the enum value.
            Assert.Equal("1.0", d.GetIedVersion("A"));
            Assert.Equal(new string[] { "REM601_1.0" }, d.ProductTypes);
            Assert.Equal("19200", DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601PropertyDescriptors.DefaultBaudRate);
            // Configurations of 2.1 and 2.5 share the 2.0 data.
            Assert.Equal("2.0", d.GetDataVersion("2.5"));
            // Version 1.5 is expected back unchanged.
            Assert.Equal("1.5", d.GetDataVersion("1.5"));
        }
    }
}
