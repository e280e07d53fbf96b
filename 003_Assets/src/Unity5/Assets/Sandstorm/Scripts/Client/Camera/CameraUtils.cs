/*
 * Static camera helpers: classify the screen as 4:3 or 16:9, capture a screenshot under
 * Application.persistentDataPath, and share an image file once it exists. CaptureScreenShot first
 * deletes any earlier file with the same fixed name. That way the wait loop in __ShareScreenshot,
 * given the returned full path, waits for the new capture rather than finding a stale one. Sharing
 * runs as a coroutine on InstanceManager.Instance and then invokes the optional callback.
 */
using System.IO;
using UnityEngine;
using System.Collections;

public static class CameraUtils {

	public enum EAspectRatio
	{
		Aspect_16_9,
		Aspect_4_3
	}

	public static EAspectRatio GetScreenAspect(){

		//3:2 ipad mini --> 4:3
		float t = (float)Screen.width / Screen.height;

		// Width divided by height: 2048x1536 gives 1.333 and counts as 4:3, while 1920x1080 gives
		// 1.778 and counts as 16:9.
		if ( t <= 1.34 ) 
		{ 
			return EAspectRatio.Aspect_4_3;
		}
		else return EAspectRatio.Aspect_16_9;
	}
	
	public delegate void ShareDone();
	
	public static string CaptureScreenShot(){
		
		string filename = "screenshot0000.png";
		
		if(File.Exists(Application.persistentDataPath + "/" + filename))
			File.Delete(Application.persistentDataPath + "/" + filename);
		
		return Application.persistentDataPath + "/" + __CaptureScreenShot("screenshot0000.png");
	}
	
	private static string __CaptureScreenShot(string filename){
		
		Application.CaptureScreenshot(filename);
		
		return filename;
	}
	
	public static void ShareScreenshot(string filename, ShareDone callback){
		
		InstanceManager.Instance.StartCoroutine(__ShareScreenshot(filename, callback));
	}
	
	/// <summary>
	/// Polls every half second with no timeout, so if the file never appears, neither the share nor
	/// the callback ever happens.
	/// </summary>
	private static IEnumerator __ShareScreenshot(string filename, ShareDone callback)
	{
		while(!File.Exists(filename)) yield return new WaitForSeconds(0.5f);
		
		PlatformUtils.Instance.ShareImage(filename, Localization.Get("TID_GALLERY_SHARE_IMAGE_TEXT"));
		
		if(callback != null) 
			callback();
	}
}
