/*
 * Checks each Guard method. Invalid input must raise the expected exception type, with ParamName
 * taken from the name passed in, or "fileExtension" when none is given. Valid input must pass
 * without throwing. The failing cases are a blank path, a null extension, a null object, a zero
 * time span, a negative count and an empty string.
 */
using System;
using Xunit;

namespace BraroTec.ProcessingService.Common.Tests
{
    public class GuardTests
    {
        [Fact]
        public void ChecksThrowTheirExceptionTypesAndPassValidValues()
        {
            Assert.Throws<ArgumentException>(() => Guard.ValidatePath(" "));
            // When a parameter name is given as the second argument, it is expected to come back
            // as ParamName.
            Assert.Equal("path", Assert.Throws<ArgumentException>(() => Guard.ValidatePath("", "path")).ParamName);
            Assert.Equal("fileExtension", Assert.Throws<ArgumentException>(() => Guard.ValidateFileExtension(null)).ParamName);
            Assert.Equal("obj", Assert.Throws<ArgumentNullException>(() => Guard.CheckForNull(null, "obj")).ParamName);
            Assert.Throws<ArgumentOutOfRangeException>(() => Guard.CheckGreaterThanZero(TimeSpan.Zero, "interval"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Guard.CheckGreaterThanZero(-1, "count"));
            Assert.Throws<ArgumentException>(() => Guard.CheckNotEmtpy("", "name"));

            Guard.ValidatePath("a.txt");
            Guard.ValidatePath("a.txt", "path");
            Guard.ValidateFileExtension(".txt");
            Guard.CheckForNull(new object(), "obj");
            Guard.CheckGreaterThanZero(TimeSpan.FromSeconds(1), "interval");
            Guard.CheckGreaterThanZero(1, "count");
            Guard.CheckNotEmtpy("x", "name");
        }
    }
}
