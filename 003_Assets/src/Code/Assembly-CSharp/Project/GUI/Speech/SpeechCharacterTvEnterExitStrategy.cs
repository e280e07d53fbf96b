/*
 * Uses the TV character's own frame-and-picture animation as the speech view's enter and exit
 * animation. It raises isPlayingAnimation and passes OnAnimationOver as the completion callback.
 */
using UnityEngine;

public class SpeechCharacterTvEnterExitStrategy : SpeechEnterExitStrategy
{
    SpeechCharacterTvView characterTvView;

    protected override void ExtendedEnter(SpeechView _view)
    {
        base.ExtendedEnter(_view);

        characterTvView = _view.character as SpeechCharacterTvView;
        if(characterTvView != null)
        {
            isPlayingAnimation = true;
            characterTvView.Enter(OnAnimationOver);
        }
    }

    protected override void ExtendedExit(SpeechView _view)
    {
        if (characterTvView != null)
        {
            characterTvView.Exit(OnAnimationOver);
        }
        else
        {
            isPlayingAnimation = false;
        }
    }
}
