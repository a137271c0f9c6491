// Stand-in for the Heyzap social and ads SDK, which is not here: it prints what it would post or show.
public static class HeyzapLib
{
	public static void checkin(string message)
	{
		System.Console.WriteLine("Heyzap check-in: " + message);
	}

	public static void showLeaderboards()
	{
		System.Console.WriteLine("Heyzap leaderboards shown");
	}
}
