/*
 * Defines numeric target platform identifiers and three tables built from them. The first pairs
 * selected targets with string keys, the second lists the targets treated as consoles, and the
 * third maps platform names, ignoring case, to bit masks made by shifting 1 left by the
 * identifier. GetTargetNameFromMask looks up a string key in the first table by exact key value.
 */
using System.Collections.Generic;

namespace SolbeTec.Utils;

public class Targets
{ 
	/// <summary>
	/// Identifiers run from 0 to 63, with -1 for unknown, so each of the others fits one bit of a
	/// 64-bit mask.
	/// </summary>
	public const int kTARGET_UNKNOWN = -1;
	public const int kTARGET_WINDOWS = 0;
	public const int kTARGET_MACOS = 1;
	public const int kTARGET_IOS = 2;
	public const int kTARGET_ANDROID = 3;
	public const int kTARGET_PSP = 4;
	public const int kTARGET_HTML5 = 5;
	public const int kTARGET_WINDOWS_CPLUSPLUS = 6;
	public const int kTARGET_LINUX = 7;
	public const int kTARGET_RASPBERRY_PI = 8;
	public const int kTARGET_BLACKBERRY = 9;
	public const int kTARGET_XBOX_360 = 10;
	public const int kTARGET_PLAYSTATION_SUITE = 11;
	public const int kTARGET_WINDOWS_PHONE = 12;
	public const int kTARGET_SYMBIAN = 13;
	public const int kTARGET_STEAM_WORKSHOP = 14;
	public const int kTARGET_METRO_JAVASCRIPT = 15;
	public const int kTARGET_TIZEN = 16;
	public const int kTARGET_WINDOWS_TEST_CPLUSPLUS = 17;
	public const int kTARGET_ANDROID_MIPS = 18;
	public const int kTARGET_NEOGEOX = 19;
	public const int kTARGET_LLVM_WINDOWS = 20;
	public const int kTARGET_LLVM_ANDROID = 21;
	public const int kTARGET_METRO_NATIVE = 22;
	public const int kTARGET_TIZEN_NATIVE = 23;
	public const int kTARGET_LLVM_TIZEN = 24;
	public const int kTARGET_LLVM_IOS = 25;
	public const int kTARGET_LLVM_MAC = 26;
	public const int kTARGET_LLVM_LINUX = 27;
	public const int kTARGET_LLVM_WINDOWS_PHONE = 28;
	public const int kTARGET_LLVM_WINDOWS_8 = 29;
	public const int kTARGET_ANDROID_TEST = 30;
	public const int kTARGET_PSVITA = 31;
	public const int kTARGET_PS4 = 32;
	public const int kTARGET_WIIU = 33;
	public const int kTARGET_3DS = 34;
	public const int kTARGET_XBONE = 35;
	public const int kTARGET_LLVM_PSVITA = 36;
	public const int kTARGET_LLVM_PS4 = 37;
	public const int kTARGET_LLVM_WIIU = 38;
	public const int kTARGET_LLVM_3DS = 39;
	public const int kTARGET_LLVM_XBONE = 40;
	public const int kTARGET_PS3 = 41;
	public const int kTARGET_LLVM_PS3 = 42;
	public const int kTARGET_FREE = 43;
	public const int kTARGET_YOYOPLAYER = 44;

	public const int kTARGET_MICROSOFT_UAP = 45;
	public const int kTARGET_LLVM_MICROSOFT_UAP = 46;

	public const int kTARGET_ANDROID_TV = 47;
	public const int kTARGET_LLVM_ANDROID_TV = 48;
	public const int kTARGET_AMAZON_FIRE_TV = 49;
	public const int kTARGET_LLVM_AMAZON_FIRE_TV = 50;
	public const int kTARGET_ANDROID_TV_TEST = 51;
	public const int kTARGET_ALLOW_JAVASCRIPT = 52;

	public const int kTARGET_APPLE_TV = 53;
	public const int kTARGET_LLVM_APPLE_TV = 54;

	public const int kTARGET_LLVM_RASPBERRY_PI = 55;

	public const int kTARGET_AMAZON_FIRE_EXPIRED = 56;

	public const int kTARGET_SWITCH = 57;
	public const int kTARGET_LLVM_SWITCH = 58;

	public const int kTARGET_PS5 = 59;
	public const int kTARGET_LLVM_PS5 = 60;

	public const int kTARGET_XBOXSERIESXS = 61;
	public const int kTARGET_LLVM_XBOXSERIESXS = 62;

	public const int kTARGET_WEBASSEMBLY = 63;

	// New ones
	public const int kTARGET_OPERAGX = kTARGET_3DS;
	/// <summary>
	/// These constants reuse the values of earlier identifiers, so each pair compares equal and
	/// shares one mask bit: REDDIT = PSVITA = 31, LLVM_REDDIT = LLVM_PSVITA = 36, SWITCH2 = WIIU =
	/// 33 and LLVM_SWITCH2 = LLVM_WIIU = 38, just as OPERAGX equals 3DS = 34.
	/// </summary>
	public const int kTARGET_REDDIT = kTARGET_PSVITA;
	public const int kTARGET_LLVM_REDDIT = kTARGET_LLVM_PSVITA;
	public const int kTARGET_SWITCH2 = kTARGET_WIIU;
	public const int kTARGET_LLVM_SWITCH2 = kTARGET_LLVM_WIIU;

	/// <summary>
	/// Each entry pairs a target identifier with a string key, and the list keeps the order written
	/// here.
	/// </summary>
	public static readonly List<KeyValuePair<int, string>> TargetList = new List<KeyValuePair<int, string>>
	{
		new KeyValuePair<int, string>(kTARGET_WINDOWS_CPLUSPLUS, "IncludedFilesPlatform_Windows"),
		new KeyValuePair<int, string>(kTARGET_MACOS, "IncludedFilesPlatform_Mac_OS_X"),
		new KeyValuePair<int, string>(kTARGET_IOS, "IncludedFilesPlatform_iOS"),
		new KeyValuePair<int, string>(kTARGET_ANDROID, "IncludedFilesPlatform_Android"),
		new KeyValuePair<int, string>(kTARGET_HTML5, "IncludedFilesPlatform_HTML5"),
		new KeyValuePair<int, string>(kTARGET_LINUX, "IncludedFilesPlatform_Ubuntu_Linux"),
		new KeyValuePair<int, string>(kTARGET_PS4, "IncludedFilesPlatform_PlayStation_4"),
		new KeyValuePair<int, string>(kTARGET_PS5, "IncludedFilesPlatform_PlayStation_5"),
		new KeyValuePair<int, string>(kTARGET_XBOXSERIESXS, "IncludedFilesPlatform_Xbox_Series_XS"),
		new KeyValuePair<int, string>(kTARGET_SWITCH, "IncludedFilesPlatform_Switch"),
		new KeyValuePair<int, string>(kTARGET_SWITCH2, "IncludedFilesPlatform_Switch2"),
		new KeyValuePair<int, string>(kTARGET_APPLE_TV, "IncludedFilesPlatform_TV_OS"),
		new KeyValuePair<int, string>(kTARGET_OPERAGX, "IncludedFilesPlatform_OPERAGX"),
		new KeyValuePair<int, string>(kTARGET_REDDIT, "IncludedFilesPlatform_Reddit"),
	};

	/// <summary>
	/// Holds identifiers, not masks, so the SWITCH2 entry is the value 33.
	/// </summary>
	public static readonly List<int> ConsoleTargets = new List<int>
	{
		kTARGET_PS4,
		kTARGET_PS5,
		kTARGET_XBOXSERIESXS,
		kTARGET_SWITCH,
		kTARGET_SWITCH2,
	};

	/// <summary>
	/// Returns the Value of the first entry whose Key equals the argument once the key is widened
	/// to long; for example, 57 gives "IncludedFilesPlatform_Switch". With no match, Find returns a
	/// default KeyValuePair, so the result is null.
	/// </summary>
	public static string GetTargetNameFromMask(long _targetMask)
	{
		return TargetList.Find(item => item.Key == _targetMask).Value;
	}

	/// <summary>
	/// Keys ignore case, so "PS4" and "ps4" find the same entry. Identifiers of 32 and above use a
	/// long shift because an int shift masks its count to five bits: 1 &lt;&lt; 32 gives 1, while
	/// 1L &lt;&lt; 32 gives 4294967296. Smaller identifiers use int shifts, so 1 &lt;&lt;
	/// kTARGET_HTML5 is 32.
	/// </summary>
	public static Dictionary<string, long> TargetMask = new(System.StringComparer.OrdinalIgnoreCase)
	{
		{"Mac", 1 << kTARGET_MACOS },
		{"ios", 1 << kTARGET_IOS },
		{"android", 1 << kTARGET_ANDROID },
		{"HTML5", 1 << kTARGET_HTML5 },
		{"Windows", 1 << kTARGET_WINDOWS_CPLUSPLUS },
		{"Linux", 1 << kTARGET_LINUX },
		{"WinPhone8", 1 << kTARGET_WINDOWS_PHONE },
		{"ps4", 1L << kTARGET_PS4 },
		{"ps5", 1L << kTARGET_PS5 },
		{"xboxone", 1L << kTARGET_XBONE },
		{"xboxseriesxs", 1L << kTARGET_XBOXSERIESXS },
		{"windowsuap", 1L << kTARGET_MICROSOFT_UAP },
		{"tvos", 1L << kTARGET_APPLE_TV },
		{"switch", 1L << kTARGET_SWITCH },
		{"switch2", 1L << kTARGET_SWITCH2 },
		{"wasm", 1L << kTARGET_WEBASSEMBLY},
		{"operagx", 1L << kTARGET_OPERAGX},
		{"reddit", 1L << kTARGET_REDDIT},
	};
}
