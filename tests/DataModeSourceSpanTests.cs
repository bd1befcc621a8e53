/*
 * Checks DataModeSourceSpan in three ways. Each constructor must turn the mode variant it is given
 * into TherapyModeVariantFlags. SourceCategory must split sources into NoData and DeviceData. A
 * span written in its binary layout and read back must keep its source, mode, dates and variant.
 */
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class DataModeSourceSpanTests
    {
        [Fact]
        public void EachConstructorGivesItsVariantAsAFlag()
        {
            // The span covers two days from Samples.Night; the dates play no part in the variant
            // checks.
            var end = Samples.Night.AddDays(2);

            // With no variant argument the flags are None, and each TherapyModeVariant value has
            // the same number as its flag, so BipapWithVAutoSet (2) comes out as
            // BipapWithVAutoSetModeFlag (0x02).
            Assert.Equal(TherapyModeVariantFlags.None, new DataModeSourceSpan(DeviceDataSource.Unknown, TherapyModes.BiLevel, Samples.Night, end).ModeVariant);
            Assert.Equal(TherapyModeVariantFlags.BipapWithVAutoSetModeFlag,
                new DataModeSourceSpan(DeviceDataSource.Unknown, TherapyModes.BiLevel, Samples.Night, end, TherapyModeVariant.BipapWithVAutoSet).ModeVariant);
            Assert.Equal(TherapyModeVariantFlags.StandAloneCPAP,
                new DataModeSourceSpan(DeviceDataSource.Unknown, TherapyModes.BiLevel, Samples.Night, end, TherapyModeVariant.StandAloneCPAP).ModeVariant);
            // The flags overload keeps a set of two flags exactly as given.
            Assert.Equal(TherapyModeVariantFlags.StandAloneCPAP | TherapyModeVariantFlags.BipapWithVAutoSetModeFlag,
                new DataModeSourceSpan(DeviceDataSource.Unknown, TherapyModes.BiLevel, Samples.Night, end, TherapyModeVariantFlags.StandAloneCPAP | TherapyModeVariantFlags.BipapWithVAutoSetModeFlag).ModeVariant);
        }

        [Fact]
        public void TheSourceCategoryTellsNoDataFromDeviceData()
        {
            // Unknown255 and NoData are both among the NoData sources listed in
            // SourceCategoryType, and the V3 span reports the same category.
            Assert.Equal(SourceCategories.NoData, new DataModeSourceSpan(DeviceDataSource.Unknown255, TherapyModes.Other, Samples.Night, Samples.Night).SourceCategory);
            Assert.Equal(SourceCategories.NoData, new PSTD.V3.DataModeSourceSpanV3(DeviceDataSource.NoData, TherapyModes.Other, Samples.Night, Samples.Night).SourceCategory);
            // 42 is not one of the sources that SourceCategoryType lists as NoData, so the span
            // reports DeviceData.
            Assert.Equal(SourceCategories.DeviceData, new DataModeSourceSpan((DeviceDataSource)42, TherapyModes.Other, Samples.Night, Samples.Night).SourceCategory);
        }

        [Fact]
        public void ASpanComesBackFromItsLayout()
        {
            var span = new DataModeSourceSpan((DeviceDataSource)42, TherapyModes.BiLevel, Samples.Start, Samples.Start.AddDays(2), TherapyModeVariant.BipapWithVAutoSet);

            // The TherapyModeVariant given at construction comes back from the layout as its
            // matching flag.
            DataModeSourceSpan read = Samples.Reread<DataModeSourceSpan>(span);

            // Samples.Start is in whole seconds, so both dates survive the layout's whole-second
            // times unchanged, and the tuple compares all five fields in one assert.
            Assert.Equal(((DeviceDataSource)42, TherapyModes.BiLevel, Samples.Start, Samples.Start.AddDays(2), TherapyModeVariantFlags.BipapWithVAutoSetModeFlag),
                (read.DeviceDataSource, read.TherapyMode, read.StartDate, read.EndDate, read.ModeVariant));
        }
    }
}
