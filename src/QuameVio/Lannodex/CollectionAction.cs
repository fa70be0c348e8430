/*
 * Gives the collection scene's PlayMaker actions one place to reach the save data, popups,
 * character database and the HUD's placemat, missions and panes. The HUD is found in the scene on
 * first use and kept. The placemat, mission and panes properties all go through it, so they need a
 * CollectionHudManager in the scene.
 */
using HutongGames.PlayMaker;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>A state action of the collection scene's machine, with the services the actions share.</summary>
    public abstract class CollectionAction : FsmStateAction
    {
        private CollectionHudManager m_hud;

        protected LannodexSaveService saveService
        {
            get { return LannodexSaveService.Instance; }
        }

        protected IPopupService popupService
        {
            get { return NewPopupService.Instance; }
        }

        protected CollectionHudManager hud
        {
            // Keeping the found HUD avoids a scene search on every access; Unity's null check
            // searches again once the kept HUD is destroyed.
            get { return m_hud != null ? m_hud : (m_hud = Object.FindObjectOfType<CollectionHudManager>()); }
        }

        protected MivilinDatabase mivilinDatabase
        {
            get { return MivilinDatabase.Instance; }
        }

        protected PlacematViewModel PlacematViewModel
        {
            get { return hud.PlacematViewModel; }
        }

        protected MissionService missionService
        {
            get { return hud.missionService; }
        }

        protected CollectionPanesController PanesController
        {
            get { return hud.panesController; }
        }
    }
}
