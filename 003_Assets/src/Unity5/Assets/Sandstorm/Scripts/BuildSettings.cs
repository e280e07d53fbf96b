/*
 * Holds the build's fixed configuration: enums for environment, build mode, flow mode and source
 * platform, static selections of each, and an ordered list of scene asset paths. GetSceneByIndex
 * bounds-checks an index into that list. It then returns either the full path or, by default, the
 * bare scene name produced by GetSceneNameFromFullPath, which strips folders and extension. An
 * out-of-range index yields null instead of throwing.
 */
using UnityEngine;

public class BuildSettings 
{
	public enum ETargetEnvironment
	{
		PROD,
		STAGE,
		TESTING,
		DEV,
		INTEGRATION,
		LOCAL,
		OFFLINE,
		LANMELIX,
		PRILAREX,
		LORRITRO
	};

	public enum EBuildMode
	{
		RELEASE,
		DEBUG,
		CUSTOM
	};

	public enum EFlowMode
	{
		NONE,
		FULL,
		DEMO,
		PROFILER,
	};

	public enum ESourcePlatform
	{
		NONE,
		GAME_CENTER,
		GOOGLE_PLAY,
		GAME_CIRCLE,
		FACEBOOK
	};

	public const string APPLICATION_ID = "897569594076";

	public static readonly EBuildMode BUILD_MODE = EBuildMode.RELEASE;

	public static readonly ETargetEnvironment TARGET_ENVIRONMENT = ETargetEnvironment.PROD;

	public static readonly EFlowMode FLOW_MODE = EFlowMode.FULL;

	public static readonly ESourcePlatform SOURCE_PLATFORM = ESourcePlatform.GOOGLE_PLAY;

	/// <summary>
	/// Scenes are looked up by position, so inserting, removing or reordering an entry shifts every
	/// later index; for example, index 21 is currently PvPLoading.
	/// </summary>
	public static string[] scenes = new string[]
	{
    /*0*/	"Assets/Sandstorm/Scenes/LaunchScene.unity",
    /*1*/	"Assets/Sandstorm/Scenes/LoadingScene.unity",
    /*2*/	"Assets/Sandstorm/Scenes/LoginScene.unity",
    /*3*/	"Assets/Sandstorm/Scenes/MoviePlayer.unity",
    /*4*/	"Assets/Sandstorm/Scenes/WorldMap/Suburbs_01.unity",
    /*5*/	"Assets/Sandstorm/Scenes/WorldMap/Dunes_01.unity",
    /*6*/	"Assets/Sandstorm/Scenes/WorldMap/Ashlands_01.unity",
    /*7*/	"Assets/Sandstorm/Scenes/Taverns/Tavern_scavenger.unity",
    /*8*/	"Assets/Sandstorm/Scenes/Taverns/Tavern_butcher.unity",
    /*9*/	"Assets/Sandstorm/Scenes/Taverns/Tavern_tyrant.unity",
    /*10*/	"Assets/Sandstorm/Scenes/Cities/Butchers_01.unity",
    /*11*/	"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_02.unity",
    /*12*/	"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_03.unity",
    /*13*/	"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_04.unity",
    /*14*/	"Assets/Sandstorm/Scenes/Cities/Scavengers_01.unity",
    /*15*/	"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_02.unity",
    /*16*/	"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_03.unity",
    /*17*/	"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_04.unity",
    /*18*/	"Assets/Sandstorm/Scenes/Cities/Tyrants_city_var/Tyrants_City_Var_02.unity",
    /*19*/	"Assets/Sandstorm/Scenes/Cities/Tyrants_city_var/Tyrants_City_Var_03.unity",
    /*20*/	"Assets/Sandstorm/Scenes/Empty.unity",
    /*21*/	"Assets/Sandstorm/Scenes/PvPLoading.unity",
    /*22*/	"Assets/Sandstorm/Scenes/Profiler.unity"
	};

	/// <summary>
	/// Any index below 0 or at or beyond scenes.Length returns null. Index 2 returns "LoginScene"
	/// with the default _onlyName true, and the full "Assets/Sandstorm/Scenes/LoginScene.unity"
	/// with false.
	/// </summary>
	public static string GetSceneByIndex( int _index, bool _onlyName = true )
	{
		string scene = null;

		if ( _index > -1 && _index < scenes.Length )
		{
			var scenePath = scenes[_index];

			if( _onlyName )
			{
				scene = GetSceneNameFromFullPath( scenePath ); 
			}
			else
			{
				scene = scenePath;
			}
		}

		return scene;
	}

	/// <summary>
	/// Keeps the text after the last '/' and then the text before the first '.'. So
	/// ".../WorldMap/Dunes_01.unity" becomes "Dunes_01", a name such as "a.b.unity" becomes "a",
	/// and a path without '/' is used whole. A null argument throws at the first Split.
	/// </summary>
	public static string GetSceneNameFromFullPath( string _fullPath )
	{
		string fullPath = _fullPath;
		
		string[] pathTokens = fullPath.Split('/');
		fullPath = pathTokens[pathTokens.Length - 1];
		
		string[] extTokens = fullPath.Split ('.');
		fullPath = extTokens[0];
		
		return fullPath;
	}

}
