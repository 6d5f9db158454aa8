/*
 * Checks how Parser turns tab-separated title listings into a Summary of per-title info rows and
 * Mb totals. The listing text ends in "|" and a count. Tests cover Titles and, via titles.txt in a
 * WorkDir, TitlesCached.
 */
using System;
using System.IO;
using Welsano.Core;
using Xunit;

namespace Welsano.Tests
{
	public class ParserTests
	{
		const string Halo = "F:/Halo/default.xbe\tHalo\t2097152\t3145728\t4d530004\t2\t10\t0\t1";
		const string Zelda = "F:/Zelda/default.xbe\tZelda\t1048576\t1048576\t0000abcd\t0\t3\t0\t4";

		[Fact]
		public void TitlesListingGivesEachTitleAndTheTotals()
		{
			Parser parser = new Parser();
			parser.dir = "F:/";
			// Expected totals are sums of the two rows: files 10+3=13, folders 2+0=2, size 2+1=3
			// Mb, space 3+1=4 Mb, and slack 4-3=1 Mb.
			Parser.Summary s = parser.Titles(Halo + "\n" + Zelda + "|2", true);
			Assert.Equal(2, s.nbTitles);
			Assert.Equal(13, s.totnbFiles);
			Assert.Equal(2, s.totnbFolders);
			Assert.Equal("3 Mb", s.totSizeMb);
			Assert.Equal("4 Mb", s.totSpaceMb);
			Assert.Equal("1 Mb", s.slackMb);
			Assert.Equal(new string[] { "Halo", "2", "Halo", "10", "2", "NTSC", "4d530004", "3", "1", "default.xbe", "F:/Halo/" }, (string[]) s.info[0]);
			Assert.Equal("PAL", ((string[]) s.info[1])[5]);
		}

		[Fact]
		public void RegionsOutsideTheKnownOnesAreNone()
		{
			Parser parser = new Parser();
			parser.dir = "G:/Games/";
			string listing = "G:/Games/A/default.xbe\tA\t0\t0\t00000001\t0\t1\t0\t2\nG:/Games/B/default.xbe\tB\t0\t0\t00000002\t0\t1\t0\t3\n" +
				"G:/Games/C/default.xbe\tC\t0\t0\t00000003\t0\t1\t0\t7|3";
			Parser.Summary s = parser.Titles(listing, true);
			// The last field picks the region: the test expects 1 to give NTSC, 4 PAL, 2 JP, 3
			// Mix, and 7 None.
			Assert.Equal(new string[] { "JP", "Mix", "None" }, new string[] { ((string[]) s.info[0])[5], ((string[]) s.info[1])[5], ((string[]) s.info[2])[5] });
			Assert.Equal("B", ((string[]) s.info[1])[2]);
		}

		[Fact]
		public void SecondGameFolderAddsToTheFirst()
		{
			Parser parser = new Parser();
			parser.dir = "F:/";
			parser.Titles(Halo + "|1", true);
			// With false, Titles adds Zelda to the earlier Halo summary, giving 2; with true
			// below, it starts over and gives 1.
			Parser.Summary s = parser.Titles(Zelda + "|1", false);
			Assert.Equal(2, s.nbTitles);
			parser.dir = "F:/";
			s = parser.Titles(Zelda + "|1", true);
			Assert.Equal(1, s.nbTitles);
		}

		[Fact]
		public void CacheFileGivesTheSameSummaryAndNoneWithoutIt()
		{
			using (new WorkDir())
			{
				Parser parser = new Parser();
				parser.dir = "F:/";
				// When titles.txt is missing, the summary comes back with no titles instead of an
				// error.
				Assert.Equal(0, parser.TitlesCached().nbTitles);
				File.WriteAllText("titles.txt", Halo + "\n" + Zelda + "\n");
				Parser.Summary s = parser.TitlesCached();
				Assert.Equal(2, s.nbTitles);
				Assert.Equal(13, s.totnbFiles);
				Assert.Equal("Zelda", ((string[]) s.info[1])[0]);
			}
		}
	}
}
