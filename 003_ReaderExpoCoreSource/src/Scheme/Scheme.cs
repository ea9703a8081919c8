/*
 * Holds one reader layout: named groups of floating panels with their positions and sizes, a
 * hotkey, the names of active plugins and the feature parameters those panels need. The parameters
 * are not chosen freely but derived from the panels: each panel's required features, looked up in
 * CoreManager.Instance.FeatureManager, contribute their accepted params. Rebuild syncs the scheme
 * with a user selection in a fixed order. It drops deselected panels, then lays out newly selected
 * ones in rows below the existing ones. It then recomputes the accepted params and copies their
 * active flags from the displayed params. Each PanelDetails keeps PanelIDs, PanelPositions and
 * PanelSizes as parallel lists that must stay aligned by index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ReaderExpoCore.Source.Feature;
using ReaderExpoCore.Source.FloatingPanel;
using ReaderExpoCore.Source.Utils;
using System.Drawing;

namespace ReaderExpoCore.Source.Scheme
{
  public sealed class Scheme
  {
    #region Members
    private String prName;
    private String prDescription;
    /// <summary>
    /// One entry per panel group; the group's PanelName is also the key used to find its manager in
    /// CoreManager.Instance.PanelManager.
    /// </summary>
    private List<PanelDetails> prPanelDetails;
    /// <summary>
    /// Accepted feature params with an active flag each, derived from the panels in prPanelDetails.
    /// </summary>
    private FeatureParams prFeatureParams;
    private List<String> prActivePlugins;
    private Keys prHotkey;
    #endregion

    #region Public methods & properties

    /// <summary>
    /// Panel details are stored before BuildFeatureParams runs, because that method reads
    /// PanelDetails to decide which params to accept. A param in aActiveParams that no panel needs
    /// is added first, so SetParamActive always finds an entry for it.
    /// </summary>
    public Scheme( String aName, String aDescription, List<PanelDetails> aPanelDetails, Keys aHotkey, List<EnumContainer> aActiveParams, List<String> aActivePlugins, Boolean aUseDefaultValues )
		{
      Name = aName;
      Description = aDescription;
      prPanelDetails = aPanelDetails;
      prHotkey = aHotkey;
      prActivePlugins = aActivePlugins;

      prFeatureParams = new FeatureParams();
      BuildFeatureParams( aUseDefaultValues );

      foreach ( EnumContainer enumContainer in aActiveParams )
      {
        if ( !FeatureParams.HasAcceptedParam( enumContainer ) )
        {
          FeatureParams.AddAcceptedParam( enumContainer, aUseDefaultValues );
        }
        FeatureParams.SetParamActive( enumContainer, true );
      }
		}

    /// <summary>
    /// Leaves FeatureParams and ActivePlugins null until they are assigned through their setters.
    /// </summary>
    public Scheme()
    {
      Name = "";
      Description = "";
      prPanelDetails = new List<PanelDetails>();
      prHotkey = Keys.None;
    }

    public String Name
    {
      get
      {
        return prName;
      }
      set
      {
        prName = value;
      }
    }

    public String Description
    {
      get
      {
        return prDescription;
      }
      set
      {
        prDescription = value;
      }
    }

    public List<PanelDetails> PanelDetails
    {
      get
      {
        return prPanelDetails;
      }
      set
      {
        prPanelDetails = value;
      }
    }

    public Keys Hotkey
    {
      get
      {
        return prHotkey;
      }
      set
      {
        prHotkey = value;
      }
    }

    public FeatureParams FeatureParams
    {
      get
      {
        return prFeatureParams;
      }
      set
      {
        prFeatureParams = value;
      }
    }

    public List<String> ActivePlugins
    {
      get
      {
        return prActivePlugins;
      }
      set
      {
        prActivePlugins = value;
      }
    }

    #endregion

    #region Rebuild

    /// <summary>
    /// Panels are rebuilt before params, because RebuildActiveParams derives the available params
    /// from the updated panel lists.
    /// </summary>
    public void Rebuild( int aMaxPanelPlacementWidth, Dictionary<string, List<EnumContainer>> aSelectedPanels,
      List<String> aActivePlugins, FeatureParams aDisplayedFeatureParams, Keys aActiveHotkey )
    {
      RebuildPanels( aSelectedPanels, aMaxPanelPlacementWidth );
      RebuildActiveParams( aDisplayedFeatureParams );
      ActivePlugins = aActivePlugins;
      Hotkey = aActiveHotkey;
    }

    /// <summary>
    /// Finds the group by case-insensitive name, then the first index whose panel id, cast to int,
    /// equals aPanelID. It updates position and size at that same index. An unknown group or id
    /// changes nothing.
    /// </summary>
    public void SetPanelPosition( int aPanelID, int aLeft, int aTop, int aWidth, int aHeight, string panelName )
    {
      PanelDetails pd = GetPanelDetailsByName(panelName);
      if (pd != null)
      {
        for (int i = 0; i < pd.PanelIDs.Count; i++)
          {
            EnumContainer panelId = pd.PanelIDs[i];
            if (aPanelID == (int) panelId)
            {
              pd.PanelPositions[i] = new Point( aLeft, aTop );
              pd.PanelSizes[i] = new Size( aWidth, aHeight );
              return;
            }
          }
      }    
    }

    /// <summary>
    /// aSelectedPanels needs a key for every group name in PanelDetails, or its indexer throws.
    /// Removals are collected into a separate list first, because item.PanelIDs cannot be changed
    /// while it is being enumerated.
    /// </summary>
    private void RebuildPanels( Dictionary<string, List<EnumContainer>> aSelectedPanels, int aMaxPanelPlacementWidth )
    {
      foreach ( var item in PanelDetails )
      {
          List<EnumContainer> removedPanels = new List<EnumContainer>();

          foreach (EnumContainer panelEnum in item.PanelIDs)
          {
              if (!aSelectedPanels[item.PanelName].Contains(panelEnum))
              {
                  removedPanels.Add(panelEnum);
              }
          }

          RemovePanelDetails(removedPanels, item.PanelName);

          List<EnumContainer> newPanels = new List<EnumContainer>();

          foreach (EnumContainer selectedPanelEnum in aSelectedPanels[item.PanelName])
          {
              // A selected panel is added only if its group has a manager, the panel is not
              // Disabled and it is not already in the group.
              if (CoreManager.Instance.PanelManager.ContainsKey(item.PanelName) && !CoreManager.Instance.PanelManager[item.PanelName].GetPanel(selectedPanelEnum).Disabled && !item.PanelIDs.Contains(selectedPanelEnum))
              {
                  newPanels.Add(selectedPanelEnum);
              }
          }

          AddPanelDetails(newPanels, aMaxPanelPlacementWidth, item.PanelName);
      }
    }

    /// <summary>
    /// Runs three passes. It drops accepted params that no current panel needs, adds newly needed
    /// ones, and then lets the displayed params override active flags.
    /// </summary>
    private void RebuildActiveParams( FeatureParams aDisplayedFeatureParams )
    {
      List<EnumContainer> availableParams = new List<EnumContainer>();

      foreach (PanelDetails panel in PanelDetails)
      {
          foreach (EnumContainer param in CollectAvailableParams(panel.PanelIDs))
          {
          if ( !availableParams.Contains( param ) )
          {
            availableParams.Add( param );
          }
          }
      }
      foreach ( EnumContainer param in FeatureParams.GetAcceptedParams() )
      {
        if ( !availableParams.Contains( param ) )
        {
          FeatureParams.RemoveAcceptedParam( param );
        }
      }
      // Read after the removals, so it holds only params that are still needed.
      List<EnumContainer> previouslyAcceptedParams = FeatureParams.GetAcceptedParams();
      foreach ( EnumContainer param in availableParams )
		  {
        if ( !previouslyAcceptedParams.Contains( param ) )
        {
          FeatureParams.AddAcceptedParam( param, false );
          // A newly needed param starts at its OnByDefault state. The loop below can still
          // override that state from the displayed params.
          FeatureParams.SetParamActive( param, param.OnByDefault );
        }
      }
      // Displayed params that are no longer accepted are ignored, so they cannot re-add anything.
      foreach ( EnumContainer aFeatureParamIndex in aDisplayedFeatureParams.GetAcceptedParams() )
      {
        if ( FeatureParams.HasAcceptedParam( aFeatureParamIndex ) )
        {
          FeatureParams.SetParamActive( aFeatureParamIndex, aDisplayedFeatureParams.IsParamActive( aFeatureParamIndex ) );
        }
      }
    }

    /// <summary>
    /// For each panel id it checks every group manager, so a panel held by several managers
    /// contributes through each of them. Required features unknown to FeatureManager are skipped.
    /// The result has no duplicates and keeps the order of first appearance.
    /// </summary>
    private List<EnumContainer> CollectAvailableParams( List<EnumContainer> aPanels )
    {
      List<EnumContainer> returnValue = new List<EnumContainer>();

      foreach ( EnumContainer panelItemEnum in aPanels )
      {
          foreach (KeyValuePair<string, FloatingPanelManager> kvp in CoreManager.Instance.PanelManager)
          {
              FloatingPanelManager panelManager = kvp.Value;

              if (panelManager.HasPanel(panelItemEnum))
              {
              List<EnumContainer> panelParams = panelManager.GetPanel( panelItemEnum ).RequiredFeatures;
                  // Loop through all of this floatingpanel's required features to determine what FeatureParams are needed to use this panel
                  foreach ( EnumContainer panelParam in panelParams )
                  {
                      if ( CoreManager.Instance.FeatureManager.HasFeature( panelParam ) )
                      {
                          foreach ( EnumContainer param in CoreManager.Instance.FeatureManager.GetFeature( panelParam ).AcceptedParams )
                          {
                              if ( !returnValue.Contains( param ) )
                              {
                                  returnValue.Add( param );
                              }
                          }
                      }
                  }
              }
          }
      }
      return returnValue;
    }

    /// <summary>
    /// Uses the params of every group's panels; aUseDefaultValues is passed through to
    /// AddAcceptedParam.
    /// </summary>
    private void BuildFeatureParams( Boolean aUseDefaultValues )
    {
      foreach ( var item in PanelDetails )
      {
        foreach ( EnumContainer param in CollectAvailableParams( item.PanelIDs ) )
        {
          FeatureParams.AddAcceptedParam( param, aUseDefaultValues );
        }
      }
    }

    /// <summary>
    /// Removes the same index from all three parallel lists so that ids, positions and sizes stay
    /// aligned. RebuildPanels passes only ids it read from this group's PanelIDs.
    /// </summary>
    private void RemovePanelDetails( List<EnumContainer> aPanelsToRemove, string panelName )
    {
        PanelDetails pd = GetPanelDetailsByName(panelName);
        if (pd != null)
        {

        foreach ( EnumContainer panelId in aPanelsToRemove )
        {
            int index = pd.PanelIDs.IndexOf(panelId);

            pd.PanelIDs.RemoveAt(index);
            pd.PanelPositions.RemoveAt(index);
            pd.PanelSizes.RemoveAt(index);
        }
      }
    }

    /// <summary>
    /// Places panels left to right with 20-pixel gaps and wraps to a new row when the next one
    /// would exceed aMaxPlacementWidth. Example: width 500, existing panels ending at y=300, so
    /// posy=320. A 200x100 panel goes to (20,320), posx becomes 240 and maxheight 100. A 250-wide
    /// panel would need 240+250+20=510&gt;500, so it wraps to (20,440), since 320+100+20=440.
    /// </summary>
    private void AddPanelDetails( List<EnumContainer> aPanelsToAdd, int aMaxPlacementWidth, string panelName )
    {
        PanelDetails pd = GetPanelDetailsByName(panelName);
        if (pd != null)
        {
        int padding = 20;

        int posx = padding;
        int posy = padding;
        int maxheight = 0;
        int lastBottom = 0;
        
        // Calculate the bottom of the last placed panel
        for (int i = 0; i < pd.PanelIDs.Count; i++)
        {
            // Uses the panel's current Height from its manager, not the size stored in PanelSizes.
            int panelbottom = pd.PanelPositions[i].Y + CoreManager.Instance.PanelManager[panelName].GetPanel(pd.PanelIDs[i]).Height;
            if (panelbottom > lastBottom)
                lastBottom = panelbottom;
        }   
        
        // Increase posy to the bottom of the last placed panel (Default behaviour)
        posy += lastBottom;

        foreach ( EnumContainer e in aPanelsToAdd )
        {
          bool success = true;
          int insertIndex = 0;
          FloatingPanel.FloatingPanel panel = null;
          success = CoreManager.Instance.PanelManager[panelName].HasPanel( e );
          if ( success )
            { success = !pd.PanelIDs.Contains( e ); }
          if ( success )
          {
            panel = CoreManager.Instance.PanelManager[panelName].GetPanel( e );
          }

          if ( success )
          { 
            int panelwidth, panelheight;
            // Resizable panels are placed at their minimum width, with a height computed for that
            // width; other panels keep their current size.
            if ( ( panel.Capabilities & FloatingWindow.Capability.Resizable ) != 0 )
            {
              panelwidth = panel.MinWidth;
              panelheight = panel.CalculateHeightFromWidth( panelwidth );
            }
            else
            {
              panelwidth = panel.Width;
              panelheight = panel.Height;
            }

          	// If the new panel would be larger than the current width, then go down one row and to the left
            if(posx > padding && posx + panelwidth + padding > aMaxPlacementWidth)
            {
                posx = padding;
                posy += maxheight + padding;    
                maxheight = panelheight;
            }
            
          	// Calculate row height based on panel heights defined through min width and calculated height;
          	// after the wrap check, so a wrapping panel counts only in its new row
            if (panelheight >= maxheight) {
              maxheight = panelheight;
            }
            
            // New panels are always appended, so the entries of existing panels keep their
            // indices.
            insertIndex = pd.PanelIDs.Count;
            
              pd.PanelIDs.Insert( insertIndex, e );
              pd.PanelPositions.Insert( insertIndex, new Point( posx, posy )  );
              pd.PanelSizes.Insert( insertIndex, new Size( panelwidth, panelheight ) );
         
            // Drops any surplus trailing positions or sizes so that all three lists end with the
            // same count as PanelIDs.
            while(pd.PanelPositions.Count > pd.PanelIDs.Count)
                {
              pd.PanelPositions.RemoveAt( pd.PanelPositions.Count - 1 );
                }
              
            while(pd.PanelSizes.Count > pd.PanelIDs.Count)
                {
              pd.PanelSizes.RemoveAt( pd.PanelSizes.Count - 1 );
                }
              
            // Moves the cursor past this panel plus padding; the wrap check for the next panel
            // uses this value.
            posx += panelwidth + padding;
            // New row is triggered when panels no longer fit
          }
        }
      }
    }

    #endregion


    /// <summary>
    /// Returns the first group whose name matches, ignoring case. It returns null when the list is
    /// null, empty or has no match.
    /// </summary>
    public PanelDetails GetPanelDetailsByName(String panelName)
    {
      if (PanelDetails == null || PanelDetails.Count == 0) return null;
      foreach (PanelDetails panel in PanelDetails)
      {
        if (panel.PanelName.Equals(panelName, StringComparison.InvariantCultureIgnoreCase)) return panel;
      }
      return null;
    }

  }
}
