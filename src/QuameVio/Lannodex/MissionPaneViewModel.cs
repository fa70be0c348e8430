/*
 * Builds a mission-pane view model from a flag saying whether a mission exists and, when none
 * does, whether a challenge is running at that moment. It exposes those flags, the level to play
 * and the Heftys challenge's remaining time, which it reads from ChallengeManager and
 * ActiveChallengeData on each call. Two play handlers pass clicks on to actions supplied to the
 * constructor.
 */
using System;
using UnityEngine;
using System.ComponentModel;
using QuameVio.Windowing;
using QuameVio.Lannodex;
using DG.Tweening;
public class MissionPaneViewModel : BaseViewModel, IMissionPaneViewModel
{
	Sprite m_objectiveImage;
	bool m_missionExists;
    bool m_challengeExists;
    public MissionPaneViewModel(IconDatabase _iconDatabase, MivilinDatabase _mivilinDatabase, bool hasMission,
                                  int _levelToBePlayed, Action _missionPlayAction, Action _heftysPlayAction)
    {
        MissionPlayButtonClick = _missionPlayAction;
        HeftysPlayButtonClick = _heftysPlayAction;
        LevelToBePlayed = _levelToBePlayed;
        // A challenge is looked for only when there is no mission, so MissionExists and
        // ChallengeExists are never both true, and ChallengeExists stays as it was at
        // construction.
        if (hasMission)
        {
            m_missionExists = true;
            m_objectiveImage = null;
        }

        else
        {
            m_missionExists = false;
            if (ChallengeManager.challengeIsInProgress)
            {
                m_challengeExists = true;
            }
        }
	}

	public Sprite ObjectiveImage
	{
		get
		{
			return m_objectiveImage;
		}
	}

    public bool MissionExists
    {
        get
        {
            return m_missionExists ; 
        }
    }

    public bool ChallengeExists
    {
        get
        {
            return m_challengeExists ; 
        }
    }
    
    public string TimeRemainingTextForHeftys
    {
        get { 
           
            var challengeState = ChallengeManager.GetCurrentChallengeState();
            if (challengeState != null)
            {
                // Returns empty when there is no challenge state or no remaining time set.
                return !ActiveChallengeData.timeRemaining.HasValue ? string.Empty : challengeState.TimeRemainingText();
            }

            return string.Empty;
        }
        
    }

    public int LevelToBePlayed { get; private set; }
    /// <summary>
    /// These private events are only assigned in the constructor, so each holds just the passed
    /// action, or null if null was passed.
    /// </summary>
    event Action MissionPlayButtonClick;
    event Action HeftysPlayButtonClick;

    public void HandleMissionPlayButtonClick()
    {
        if (MissionPlayButtonClick != null) MissionPlayButtonClick();
    }

    public void HandleHeftysPlayButtonClick()
    {
        // Checks the live challenge flag, so a click is ignored once the challenge has ended, even
        // if ChallengeExists is still true.
        if(ChallengeManager.challengeIsInProgress && HeftysPlayButtonClick != null) HeftysPlayButtonClick();
        
    }
    
    public TimeSpan? GetRemainingTimeForHeftysChallenge()
    {
        // The returned state is discarded; the result is whatever
        // ActiveChallengeData.timeRemaining holds after this call.
        ChallengeManager.GetCurrentChallengeState();
        return ActiveChallengeData.timeRemaining;
    }

}

namespace QuameVio.Lannodex
{
    public interface IMissionPaneViewModel : IViewModel , INotifyPropertyChanged
    {
        bool MissionExists { get; }
        bool ChallengeExists { get; }
        void HandleMissionPlayButtonClick();
        void HandleHeftysPlayButtonClick();
        TimeSpan? GetRemainingTimeForHeftysChallenge();
        string TimeRemainingTextForHeftys { get; }
        int LevelToBePlayed { get; }
    }

    public enum LannodexCharacter

    {
        SelectCharacter ,
        Smurfette,
        Hefty,
        Clumsy,
        Brainy
    }


    public enum LannodexSuperType
    {
        SelectSuper,
        North,
        Bomb,
        Bounce,
        VSplit,
    }
}
