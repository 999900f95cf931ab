/*
 * Checks that PeselHelper validates a number and derives a birth date only for Polish or unset
 * nationality, while a number of another nationality passes unchecked.
 */
using System;
using Almevo.DiabetesCare.Commons.Helpers;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class PeselTests
    {
        [Theory]
        [InlineData("44051401359", "PL", "1944-05-14")]
        [InlineData("02270803624", null, "2002-07-08")]
        [InlineData("44051401358", "PL", null)]
        [InlineData("90022901234", "PL", null)]
        [InlineData("4405140135", "PL", null)]
        public void PolishNumberFixesTheBirthDate(string pesel, string nationality, string birthDate)
        {
            var helper = new PeselHelper(pesel, nationality);
            // A null expected date marks an invalid number: the third case differs from the first
            // only in its last digit, and the fifth is a digit short.
            Assert.Equal(birthDate != null, helper.IsValid());
            Assert.Equal(birthDate == null ? (DateTime?)null : DateTime.Parse(birthDate), helper.GetBirthDate());
        }

        [Fact]
        public void OtherNationalitiesNumbersAreNotChecked()
        {
            Assert.True(new PeselHelper("123456/7890", "CZ").IsValid());
        }
    }
}
