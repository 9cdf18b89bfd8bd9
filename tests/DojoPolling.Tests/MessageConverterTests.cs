/*
 * Checks that DojoMessageJSONConverter picks the class from the "type" field, and that a type it
 * does not know decodes to UnknownMessage.
 */
using DojoPolling.Models.Messages;
using Newtonsoft.Json;
using Xunit;

public class MessageConverterTests
{
	[Theory]
	[InlineData("{\"type\":\"ACK\",\"id\":\"7\"}", typeof(BundleAckEvent))]
	[InlineData("{\"type\":\"NEW_PRESENTER\",\"sender\":{\"userId\":\"u2\"}}", typeof(NewPresenterMessage))]
	[InlineData("{\"type\":\"SOMETHING_NEW\"}", typeof(UnknownMessage))]
	public void EachMessageTypeDecodesToItsClass(string json, System.Type expected)
	{
		Assert.IsType(expected, JsonConvert.DeserializeObject<DojoMessage>(json, new DojoMessageJSONConverter()));
	}
}
