using System;
using System.Data.SqlClient;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    public class NaviEditTests
    {
        [Fact]
        public void BlockUrlMustNameServerDatabaseAndBlock()
        {
            // The program's importers catch NEDBAccessException (an ArgumentException).
            Assert.Throws<NEDBAccessException>(() => NEDBAccess.openBlock("naviedit://127.0.0.1;Survey", false));
        }

        [Fact]
        public void UnreachableServerFailsTheOpen()
        {
            // Port 1 on this machine refuses; the importers catch this and log it.
            Assert.Throws<SqlException>(() => NEDBAccess.openBlock("naviedit://127.0.0.1,1;Survey;12", false));
        }
    }
}
