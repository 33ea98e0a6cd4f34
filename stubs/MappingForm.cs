// Stand-in for the mapping dialog ewUtils.MappingForm (outside code, not part of this library).
// It is console based: it prints the caption, title, column captions, rows and options; Execute() reads
// one line a row from standard input (the old name picked for that row, or empty for none) and returns
// false (cancel) when standard input has nothing.
using System;
using System.Collections.Generic;

namespace ewUtils
{
	public class MappingForm
	{
		private readonly List<string> items = new List<string>();
		private readonly List<string> options = new List<string>();
		private readonly Dictionary<string, string> picks = new Dictionary<string, string>();

		public string Caption { get; set; }
		public string Title { get; set; }
		public string LeftColumnCaption { get; set; }
		public string RightColumnCaption { get; set; }

		public void AddItem(string item)
		{
			items.Add(item);
		}

		public void AddOption(string option)
		{
			options.Add(option);
		}

		public bool Execute()
		{
			Console.WriteLine("== " + Caption + "\n" + Title + "\n" + LeftColumnCaption + " | " + RightColumnCaption);
			Console.WriteLine("options: " + string.Join(", ", options));
			foreach (string item in items)
			{
				Console.Write(item + " <- ");
				string line = Console.In.ReadLine();
				if (line == null)
				{
					picks.Clear();
					return false;
				}
				picks[item] = line.Trim();
			}
			return true;
		}

		public string GetItem(string item)
		{
			string pick;
			return picks.TryGetValue(item, out pick) ? pick : "";
		}
	}
}
