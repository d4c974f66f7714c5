/*
 * Tests the exact response body returned by the api/version endpoint.
 */
namespace WSReport.Tests;

public class VersionTests
{
	[Fact]
	public async Task VersionIsTheAssemblyVersion()
	{
		var text = await Site.Client().GetStringAsync("api/version");
		// The expected body includes the quote characters themselves.
		Assert.Equal("\"1.0.0.0\"", text);
	}
}
