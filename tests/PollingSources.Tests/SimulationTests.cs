using System;
using System.Globalization;
using System.Linq;
using PollingSources;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using Xunit;

/// <summary>
/// The simulated audience's answers per question type. The rest of the simulation runs through
/// PollingSession, whose participants are WPF objects that can't load here.
/// </summary>
public class SimulationTests
{
	static TWMultipleChoiceQuestion MultipleChoice(int answers, int responseLimit)
	{
		var model = new TWMultipleChoiceQuestionModel { responselimit = responseLimit };
		for (int i = 0; i < answers; i++)
			model.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer());
		return new TWMultipleChoiceQuestion(model);
	}

	[Fact]
	public void SimulatedDevicesAnswerEachQuestionTypeWithinItsChoices()
	{
		var device = new Simulated.DeviceResponse("1", DateTime.Now);
		TWMultipleChoiceQuestion single = MultipleChoice(3, 1);
		for (int i = 0; i < 50; i++)
		{
			string[] picked = Simulated.NextResponse(single, device);
			if (picked != null)
				Assert.Contains(Assert.Single(picked), new[] { "1", "2", "3" });
		}

		// Multiple responses: picks add up to the limit, with no repeats.
		var multi = new Simulated.DeviceResponse("2", DateTime.Now);
		for (int i = 0; i < 50; i++)
			Simulated.NextResponse(MultipleChoice(4, 4), multi);
		Assert.Equal(new[] { "1", "2", "3", "4" }, multi.Response.OrderBy(r => r));

		Assert.NotEmpty(Assert.Single(Simulated.NextResponse(new TWShortAnswerQuestion(new TWShortAnswerQuestionModel()), device)));
		int number = int.Parse(Assert.Single(Simulated.NextResponse(new TWNumericResponseQuestion(new TWNumericResponseQuestionModel()), device)));
		Assert.InRange(number, 1, 10);

		// Hot spot: "x, y" in percent, read back the way TWHotSpotQuestion reads it.
		string[] point = Assert.Single(Simulated.NextResponse(new TWHotSpotQuestion(new TWHotSpotQuestionModel()), device)).Split(',');
		Assert.Equal(2, point.Length);
		foreach (string value in point)
			Assert.InRange(float.Parse(value, CultureInfo.InvariantCulture), 0, 100);
	}
}
