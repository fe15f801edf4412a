/*
 * The start: plays Unity's part. Opens the "Init" scene and runs the frame loop in real time,
 * taking typed commands from standard input until `quit` or Application.Quit.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Start
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Scenes.Open();
			EngineLoop.Run(Console.In);
			return 0;
		}
	}
}
