/*
 * Unit tests for LocalizationUtility.GetInitialCulture, which picks a starting culture from a
 * requested name and the list of supported cultures.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace RPA.ManagedBA.Tests
{
    public class LocalizationUtilityTests
    {
        /// <summary>
        /// The list holds only German and the default culture, so any other request must fall back.
        /// </summary>
        private readonly List<CultureInfo> supported = new List<CultureInfo> { CultureInfo.GetCultureInfo("de"), LocalizationUtility.DefaultCulture };

        [Fact]
        public void SupportedNameIsTaken()
        {
            Assert.Equal(CultureInfo.GetCultureInfo("de"), LocalizationUtility.GetInitialCulture("de", this.supported));
        }

        [Fact]
        public void CountryCultureFallsBackToItsLanguage()
        {
            // "de-AT" is not in the list, but its parent language "de" is.
            Assert.Equal(CultureInfo.GetCultureInfo("de"), LocalizationUtility.GetInitialCulture("de-AT", this.supported));
        }

        [Fact]
        public void UnsupportedCultureFallsBackToEnglish()
        {
            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            // Pinned for the asserts below and restored in finally, so later tests on this thread
            // keep their culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(LocalizationUtility.DefaultCulture, LocalizationUtility.GetInitialCulture("fr-FR", this.supported));
                // An unknown culture name also yields the default and raises no exception.
                Assert.Equal(LocalizationUtility.DefaultCulture, LocalizationUtility.GetInitialCulture("no-such-culture", this.supported));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = current;
            }
        }
    }
}
