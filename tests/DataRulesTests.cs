/*
 * Checks standalone parts of the game: NetData must read values back in the order they were
 * written, a looping DDTween with a loop time must finish and deactivate its object, CSVReader
 * must split quoted fields and row breaks, and LocMaster must answer by language and give error
 * strings for whatever is missing.
 */
using JaldaFen;
using UnityEngine;
using Xunit;

public class DataRulesTests
{
	[Fact]
	public void NetDataReadsBackEveryTypeInOrder()
	{
		var write = new NetData.WriteData();
		var inner = new NetData.WriteData();
		inner.Add(7);
		write.Add((byte)200);
		write.Add(-123456);
		write.Add(1.5f);
		write.Add(new Vector2(1, -2));
		write.Add(new Vector3(3, 4, -5));
		write.Add(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
		write.Add("héllo");
		write.Add(inner);
		write.Add(true);
		write.Add(new Fixed(-2.25));
		write.Add(new Fixed2(new Fixed(1), new Fixed(-0.5)));
		write.Add(new Fixed3(new Fixed(1), new Fixed(2), new Fixed(3000000)));
		write.Add(FixedQuat.Euler(new Fixed3(new Fixed(10), new Fixed(20), new Fixed(30))));

		var read = new NetData.ReadData(write.Bytes);
		Assert.True(read.NextByte(out byte b) && b == 200);
		Assert.True(read.NextInteger(out int i) && i == -123456);
		Assert.True(read.NextFloat(out float f) && f == 1.5f);
		Assert.True(read.NextVector2(out Vector2 v2) && v2.x == 1 && v2.y == -2);
		Assert.True(read.NextVector3(out Vector3 v3) && v3.x == 3 && v3.y == 4 && v3.z == -5);
		Assert.True(read.NextQuaternion(out Quaternion q) && q.x == 0.1f && q.w == 0.9f);
		Assert.True(read.NextString(out string s) && s == "héllo");
		// A nested WriteData comes back as its own reader holding the inner 7.
		Assert.True(read.NextData(out NetData.ReadData sub) && sub.NextInteger(out int seven) && seven == 7);
		Assert.True(read.NextBool(out bool t) && t);
		Assert.True(read.NextFixed(out Fixed fx) && fx == new Fixed(-2.25));
		Assert.True(read.NextFixed2(out Fixed2 f2) && f2.x == new Fixed(1) && f2.y == new Fixed(-0.5));
		Assert.True(read.NextFixed3(out Fixed3 f3) && f3.z == new Fixed(3000000));
		Assert.True(read.NextFixedQuat(out FixedQuat fq));
		// The quaternion must come back bit for bit, so w is compared by its raw fixed-point
		// value.
		Assert.Equal(FixedQuat.Euler(new Fixed3(new Fixed(10), new Fixed(20), new Fixed(30))).w.RawValue, fq.w.RawValue);
		// Everything written has been read, so one more read reports failure.
		Assert.False(read.NextInteger(out _));
	}

	// A looping tween with a loop time stops looping once that time is up, ends after its last
	// leg, applies setActive and goes away.
	[Fact]
	public void LoopingTweenWithALoopTimeEnds()
	{
		var play = new Play().Run("frames 1");
		var go = new GameObject("Tweened");
		DDTween.TweenScale(go.transform, DDTween.EaseType.Linear, 0.5f, 2f, false, 0f, true, 1.2f);
		play.Run("wait 3");
		Assert.False(DDTween.HasActiveTweens(go));
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void CsvGridUnquotesAndBreaksLines()
	{
		// Holds a quoted field with a comma, doubled quotes inside quotes, a newline between rows
		// and a <r> marker inside a field.
		string[,] grid = CSVReader.SplitCsvGrid("a,\"b,c\",\"say \"\"hi\"\"\"\nline<r>two,x");
		Assert.Equal(3, grid.GetLength(0));
		Assert.Equal(2, grid.GetLength(1));
		Assert.Equal("a", grid[0, 0]);
		Assert.Equal("b,c", grid[1, 0]);
		Assert.Equal("say \"hi\"", grid[2, 0]);
		Assert.Equal("line\ntwo", grid[0, 1]);
		Assert.Equal("x", grid[1, 1]);
		// The grid is indexed column first, and the second row has only two fields, so its third
		// cell stays null.
		Assert.Null(grid[2, 1]);
	}

	[Fact]
	public void LocMasterLooksUpByLanguageAndReportsWhatIsMissing()
	{
		// The first row names the columns: key, note, then one column per language.
		LocMaster.Init(new TextAsset("KEY,NOTE,en,fr\nHELLO,greeting,Hello,Bonjour\nEMPTY,,Empty,\n"));
		LocMaster.SetLanguage("fr");
		Assert.Equal("Bonjour", LocMaster.GetText("HELLO"));
		Assert.Equal("Hello", LocMaster.GetText("en", "HELLO"));
		Assert.True(LocMaster.HasIdentifier("EMPTY"));
		// An empty cell for the language gives an error naming the key and the language, yet the
		// key still counts as present.
		Assert.Equal("ERR : EMPTY_STRING_ID [EMPTY] LANG [fr]", LocMaster.GetText("EMPTY"));
		Assert.Equal("ERR : MISSING_STRING_ID [NOPE]", LocMaster.GetText("NOPE"));
		LocMaster.SetLanguage("de");
		// With an unknown language every lookup fails, and HasIdentifier reports false even for a
		// known key.
		Assert.Equal("ERR : MISSING_LANG [de]", LocMaster.GetText("HELLO"));
		Assert.False(LocMaster.HasIdentifier("HELLO"));
	}
}
