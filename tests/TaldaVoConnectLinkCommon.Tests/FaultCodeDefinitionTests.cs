using System.Collections.Generic;
using System.IO;
using TaldaVo.ConnectLink.Common.FaultCodes;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class FaultCodeDefinitionTests : TestBase
    {
        [Fact]
        public void DefinitionFileWithACommentAmongSubCodesLoads()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("faultcodes"), "codes.xml");
            File.WriteAllText(file, "<SewerCodes><Code Value=\"C\" Description=\"Crack\" Group=\"Structural\">" +
                "<!-- Circumferential cracks first -->" +
                "<SubCode Value=\"C\" Description=\"Circumferential\" /></Code></SewerCodes>");

            var manager = new FaultCodeManager(file);

            FaultSubCode crack = manager.FindMatchingFault(new Dictionary<string, object> { { "Code", "CC" } });
            Assert.NotNull(crack);
            Assert.Equal("Crack: Circumferential", crack.Description);
        }
    }
}
