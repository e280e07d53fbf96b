using UnityEngine;

public class ChapterInfoView : MonoBehaviour
{
  public UILabel title;
  public UILabel subTitle;
  public GameObject progressionRoot;
  
  void Destroy()
  {
    title = null;
    subTitle = null;
    progressionRoot = null;
  }

  public void SetTitleSSString(SSString ssString)
  {
    if (title != null)
    {
      title.ssString = ssString;
    }
  }

  public void SetTitleTid(string tid)
  {
    if(title != null)
    {
      title.Tid = tid;
    }
  }

  public void SetSubtitleTid(string tid)
  {
    if(subTitle != null)
    {
      subTitle.Tid = tid;
    }
  }

  /// <summary>
  /// 0 means not measured yet; ProgressionBarWidthMax fills it from the bar's width on first use.
  /// </summary>
  private int progressionBarWidthMax = 0; //FIXED_ON_EDITOR

  /// <summary>
  /// This function sets the bar and percentage for current chapter in ChapterInfoView. Requirements are:
  /// There must be a Gameobject with a child called "number" with a UILabel attached.
  /// There must be another child of this same gameobject called "bar" with a UISprite attached.
  /// The current width of the bar will be "progression * barwidth / 100".
  /// FIXED_ON_EDITOR=100% is defined on editor and barwidth is measured at run time, so if bar width change due to icon positioning, 
  /// the progression simulation will still work 
  /// </summary>
  /// <param name="progression"></param>
  public void SetProgression(int progression)
  {
    if(progressionRoot != null)
    {
      Transform progressionRootTransform = progressionRoot.GetComponent<Transform>();
      Transform child = progressionRootTransform.FindChild("number");
      if(child != null)
      {
        UILabel number = child.GetComponent<UILabel>();
        if(number != null)
        {
          // Shows the percentage as, for example, "45/100".
          number.text = progression + "/100";
        }
      }

      child = progressionRootTransform.FindChild("bar");
      if(child != null)
      {
        UISprite bar = child.GetComponent<UISprite>();
        if(bar != null)
        {
          // Multiplying before dividing keeps precision with integer math: width 200 at 45 gives
          // 200*45/100 = 90. The getter runs before the width is assigned, so the first call
          // caches the full editor width.
          bar.width = ProgressionBarWidthMax * progression / 100;  //FIXED_ON_EDITOR=100% of progression is the max width of the bar
          bar.enabled = true;
        }
      }
    }
  }

  private int ProgressionBarWidthMax
  {
    get
    {
      // Stays 0 and is retried while the bar or root is missing.
      if(progressionBarWidthMax == 0 && progressionRoot != null)
      {
        Transform progressionRootTransform = progressionRoot.GetComponent<Transform>();

        Transform child = progressionRootTransform.FindChild("bar");
        if (child != null)
        {
          UISprite bar = child.GetComponent<UISprite>();
          if (bar != null)
          {
            progressionBarWidthMax = bar.width;
          }
        }
      }
      
      return progressionBarWidthMax;
    }
  }

  public void SetupCurrentMainMission()
  {
    MissionData missionData = InstanceManager.MyUserData.missionData;
    if (missionData != null)
    {
      string chapterSku = missionData.GetCurrentChapterSku();

      Mission firstMissionInChapter = missionData.GetMainMission();
      if (firstMissionInChapter != null)
      {
        SSString ssString = SSString.GetSSString();
        RulesManager.ChapterOrderData orderData = RulesManager.Instance.GetMissionChapterOrderData(firstMissionInChapter.Sku);

        ssString.Tid = "TID_CHAPTER_MISSION";
        ssString.SetUParamText(0, ""+orderData.ChapterOrder); //save order index on first mission data from mission information
        ssString.SetUParamText(1, ""+orderData.MissionOrderInChapter); 
        SetTitleSSString(ssString);
      }

      string tidDescr = RulesManager.Instance.GetChapterTidDescBySku(chapterSku);
      SetSubtitleTid(tidDescr);

      //set progression bar
      int progression = missionData.GetProgressInCurrentChapter(false); //percentaje from 0 to 100
      SetProgression(progression);
    }
  }

  //progression animator
  private int progressionAnimationInit = -1;
  private int progressionAnimationTarget = -1;
  private float progressionAnimationTimer = -1;
  private float progressionAnimationCurrentTimer = -1;

  void Update()
  {
    //animate bar
    if(progressionAnimationCurrentTimer < progressionAnimationTimer)
    {
      progressionAnimationCurrentTimer += Time.deltaTime;
      if(progressionAnimationCurrentTimer > progressionAnimationTimer)
      {
        // Clamping makes the last frame land exactly on the target and ends the loop on the next
        // Update.
        progressionAnimationCurrentTimer = progressionAnimationTimer;
      }
      // For example, init 20, target 80 and half the time elapsed give 50.
      float progress = Mathf.Lerp(progressionAnimationInit, progressionAnimationTarget, progressionAnimationCurrentTimer / progressionAnimationTimer);
      if(progress > progressionAnimationTarget)
      {
        progress = progressionAnimationTarget;
      }
      Debug.Log("Progression = " + progress);
      // The cast truncates, so 49.9 shows as 49.
      SetProgression((int)progress);
    }
  }
  //plays a progression bar animation from _progressionInit to _progressionTarget (0 to 100%) over _time seconds
  public void PlayProgressionAnimation(int _progressionInit, int _progressionTarget, float _time)
  {
    progressionAnimationInit = _progressionInit;
    progressionAnimationTarget = _progressionTarget;
    progressionAnimationTimer = _time;
    progressionAnimationCurrentTimer = 0;
  }

}
