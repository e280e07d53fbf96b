/*
 * Provides one shared instance, created when the class is first used, that reports recording as
 * disabled from construction and creates or returns thumbnail textures.
 */
using UnityEngine;
using SimpleJSON;

public sealed class RecordingManager
{
	// Singleton related
	private static readonly RecordingManager instance = new RecordingManager();
	private RecordingManager()
	{
		isRecordingEnabled = false;
		Initialize();
	}

	public static RecordingManager Instance
	{
		get{ return instance; } // Return single instance.
	}

	//--------------------------
	void Initialize()
	{

	}

	public void Destroy()
	{

	}

	bool isRecordingEnabled;

	public bool IsRecordingEnabled
	{
		get {return this.isRecordingEnabled;}
	}

	public void PlayLastRecording()
	{
		
	}

	Texture2D thumbnailTexture;

	public void TakeThumbnail()
	{

	}

	public Texture2D CreateThumbnailAsTexture2D()
	{
		// Creates a 320x200 RGBA texture without mipmaps; Clamp keeps sampling at the edges from
		// wrapping to the opposite side.
		Texture2D thumbnail = new Texture2D(320, 200, TextureFormat.RGBA32, false);
		thumbnail.wrapMode = TextureWrapMode.Clamp;
		
		return thumbnail;
	}

	public Texture2D GetThumbnailTexture()
	{
		return thumbnailTexture;
	}

}
