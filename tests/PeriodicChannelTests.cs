/*
 * Checks how RelativeTimePeriodicChannel handles wavelets. The tests cover the key built from
 * start time and session, the time a wavelet spans at the channel's period, and refusal of a
 * second wavelet under the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class PeriodicChannelTests
    {
        [Fact]
        public void WaveletsAreAddedAndTimedByTheChannelPeriod()
        {
            RelativeTimePeriodicChannel channel = Samples.Channel(40);
            RelativeTimePeriodicWavelet wavelet = Samples.Wavelet(1, 3, Enumerable.Repeat(1f, 250).ToArray());

            Assert.True(channel.AddWavelet(wavelet));

            // One minute is 60 seconds and the session is 3, giving the key "60_3".
            Assert.Same(wavelet, channel.Wavelets["60_3"]);
            // 250 samples at period 40 and 500 samples at period 20 both come to 10000, shown as
            // 10 seconds, so the period counts milliseconds per sample.
            Assert.Equal(TimeSpan.FromSeconds(10), channel.DurationOfWavelet(wavelet));
            Assert.Equal(TimeSpan.FromSeconds(10), new RelativeTimePeriodicData(TimeSpan.Zero, 20, Enumerable.Repeat(1, 500).ToList()).Duration);
        }

        [Fact]
        public void ASecondWaveletWithTheSameStartAndSessionIsRefused()
        {
            RelativeTimePeriodicWavelet kept = Samples.Wavelet(1, 3, 1f);
            RelativeTimePeriodicChannel channel = Samples.Channel(40, kept);
            // With Wavelets set to null, the AddWavelet below still succeeds, so a missing
            // dictionary is created again.
            channel.Wavelets = null;
            Assert.True(channel.AddWavelet(kept));

            // The same start and session is refused and the first wavelet stays; the same start
            // with session 4 is a new key and is accepted.
            Assert.False(channel.AddWavelet(Samples.Wavelet(1, 3, 2f)));
            Assert.True(channel.AddWavelet(Samples.Wavelet(1, 4, 2f)));

            Assert.Same(kept, channel.Wavelets["60_3"]);
            Assert.Equal(2, channel.Wavelets.Count);
            Assert.Throws<ArgumentNullException>(() => channel.AddWavelet(null));
        }
    }
}
