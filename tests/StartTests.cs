using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace HauntTheHouse.Tests
{
	// the game as its start command runs it, its gamepad on standard input
	public class StartTests
	{
		static string Run(string input, out int exitCode)
		{
			// Runs the built game. Input is closed so the game sees its end.
			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "HauntTheHouse.dll"));
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			using (Process game = Process.Start(start))
			{
				game.StandardInput.Write(input);
				game.StandardInput.Close();
				// Output is read to the end before WaitForExit, so a full pipe cannot stall both
				// processes.
				string output = game.StandardOutput.ReadToEnd();
				game.WaitForExit();
				exitCode = game.ExitCode;
				return output;
			}
		}

		[Fact]
		public void NewGameGoesFromTheTitleThroughIntroAndTutorialToTheTown()
		{
			GameStats.Wipe();
			StringBuilder input = new StringBuilder("wait 30\nCross\nwait 120\nTriangle\nwait 240\n");
			// the tutorial's fourteen lines; on the fifth, Cross possesses the bell and goes on
			for (int line = 1; line <= 15; line++)
			{
				input.Append("Cross\nwait 20\n");
			}
			input.Append("wait 240\n");

			int exitCode;
			string output = Run(input.ToString(), out exitCode);

			Assert.Equal(0, exitCode);
			// One line is printed per scene change, with the scene's type name.
			Assert.Equal("scene TitleScene\nscene LoadingScene\nscene IntroScene\nscene LoadingScene\nscene TutorialScene\nscene LoadingScene\nscene TownScene\n", output);
		}
	}
}
