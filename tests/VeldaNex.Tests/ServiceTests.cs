using System;
using System.Diagnostics;
using Xunit;

namespace VeldaNex.Tests {

    [Collection("service")]
    public class ServiceTests {
        private readonly ServiceFixture fixture;

        public ServiceTests(ServiceFixture fixture) {
            this.fixture = fixture;
        }

        [Fact]
        public void StartedServiceAnswersOnItsConfiguredEndpoint() {
            String text = "started " + Guid.NewGuid();
            fixture.Client.Log(text, EventIDs.NON);
            Assert.True(fixture.Logged(text, EventLogEntryType.Information));
        }
    }
}
