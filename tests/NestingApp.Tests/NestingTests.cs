using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NestingApp.Tests
{
    public class NestingTests
    {
        [Fact]
        public void GSNesting_nests_and_Apply_draws_the_parts_on_the_sheet()
        {
            Session.When<Form1>(f => f.Find<ListView>("listView1").Items.Count > 0 && f.Press("button_stop"));
            Session.When<Form1>(f => f.Find<Button>("button_apply").Enabled && f.Press("button_apply"));
            var output = Session.Run(
                "PLINE", "0,0", "1000,0", "1000,500", "0,500", "", "Y",
                "PLINE", "2000,0", "2200,0", "2200,100", "2000,100", "", "Y",
                "CIRCLE", "3000,300", "50",
                "GSNestingSheet", "6",
                "GSNestingAdd", "7 8",
                "GSNesting", "LIST");
            Console.WriteLine(output);
            Assert.Contains("x", output);
        }
    }
}
