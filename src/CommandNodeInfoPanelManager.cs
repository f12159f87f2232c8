/*
 * Shows energy and AC totals, production and use as text and mini graphs, copying the values from
 * the CommandNodeManager passed to Refresh. Awake caches the child widgets and sets the gray
 * backgrounds, and Start looks up the cameras for the game and UI layers. Each Refresh call on an
 * active panel repaints the backgrounds when the flag set by Highlight has changed. It copies the
 * stats only on every fifteenth active call, or on the next call after SetActive changed
 * visibility.
 */
using UnityEngine;

public class CommandNodeInfoPanelManager : MonoBehaviour {

    private Camera gameCam = null;
    private Camera uiCam = null;
    /// <summary>
    /// Gray levels for the normal and highlighted backgrounds: 40/255 ≈ 0.157 and 80/255 ≈ 0.314 on
    /// each RGB channel.
    /// </summary>
    private float bc = 40f / 255f;
	private float hc = 80f / 255f;
    private bool mIsWindows;

    [System.NonSerialized]
    public CommandNodeManager commandNodeManager = null;

    private UISprite energyBackground;
    private UISprite acBackground;
    private UILabel energyTotal;
    private UILabel energyProduction;
    private UILabel energyUse;
    private MiniGraph energyTotalGraph;
    private MiniGraph energyProductionGraph;
    private MiniGraph energyUseGraph;
    private UILabel acTotal;
    private UILabel acProduction;
    private UILabel acUse;
    private MiniGraph acTotalGraph;
    private MiniGraph acProductionGraph;
    private MiniGraph acUseGraph;

    /// <summary>
    /// Set by SetActive when visibility changes, so the next Refresh copies stats at once instead
    /// of waiting for the 15-call cycle.
    /// </summary>
    private bool immediateRefresh = false;
    /// <summary>
    /// Counts only Refresh calls made while the panel is active, because hidden calls return before
    /// the increment.
    /// </summary>
    private int updateCount = 0;

    /// <summary>
    /// highlight is the requested state, and highlighted is what the backgrounds currently show, so
    /// colors are reassigned only when the two differ.
    /// </summary>
    private bool highlight = false;
    private Color backgroundColor;
    private Color highlightColor;
    private bool highlighted = false;
	
	private void Awake() {
        backgroundColor = new Color(bc, bc, bc);
        highlightColor = new Color(hc, hc, hc);

        mIsWindows = (Application.platform == RuntimePlatform.WindowsPlayer) ||
                     (Application.platform == RuntimePlatform.WindowsEditor) ||
                     (Application.platform == RuntimePlatform.WindowsWebPlayer);
		
        // Each child looked up here must exist under this object with exactly these names, because
        // GetComponent is called directly on the Find result.
        energyBackground = transform.Find("EnergyBackground").GetComponent<UISprite>();
        acBackground = transform.Find("ACBackground").GetComponent<UISprite>();

        energyTotal = transform.Find("EnergyTotal").GetComponent<UILabel>();
        energyProduction = transform.Find("EnergyProduction").GetComponent<UILabel>();
        energyUse = transform.Find("EnergyUse").GetComponent<UILabel>();

        energyTotalGraph = transform.Find("EnergyTotalGraph").GetComponent<MiniGraph>();
        energyProductionGraph = transform.Find("EnergyProductionGraph").GetComponent<MiniGraph>();
        energyUseGraph = transform.Find("EnergyUseGraph").GetComponent<MiniGraph>();

        acTotal = transform.Find("ACTotal").GetComponent<UILabel>();
        acProduction = transform.Find("ACProduction").GetComponent<UILabel>();
        acUse = transform.Find("ACUse").GetComponent<UILabel>();

        acTotalGraph = transform.Find("ACTotalGraph").GetComponent<MiniGraph>();
        acProductionGraph = transform.Find("ACProductionGraph").GetComponent<MiniGraph>();
        acUseGraph = transform.Find("ACUseGraph").GetComponent<MiniGraph>();

        energyBackground.color = backgroundColor;
        acBackground.color = backgroundColor;
	}

    private void Start() {
        // Runs after Awake and dereferences GameSpace.instance, so that must be set by then.
        gameCam = NGUITools.FindCameraForLayer(GameSpace.instance.gameObject.layer);
        uiCam = NGUITools.FindCameraForLayer(gameObject.layer);
    }

    public void SetActive(bool active) {
        // Only a real change forces a refresh; passing the current state does nothing.
        if (gameObject.active != active) {
            NGUITools.SetActive(gameObject, active);
            immediateRefresh = true;
        }
    }

    public void Highlight(bool val) {
        highlight = val;
    }

	
	/// <summary>
	/// Uses the argument, not the public commandNodeManager field. A null argument still updates
	/// the highlight and the counter but leaves the texts and graphs unchanged.
	/// </summary>
	public void Refresh(CommandNodeManager commandNodeManager) {
        if (!gameObject.active) {
            return;
        }

        if (highlight && !highlighted) {
            highlighted = true;
            energyBackground.color = highlightColor;
            acBackground.color = highlightColor;
        } else if (!highlight && highlighted) {
            highlighted = false;
            energyBackground.color = backgroundColor;
            acBackground.color = backgroundColor;
        }

        // updateCount starts at 0, so the first active call copies stats and then calls 15, 30 and
        // so on do; call 7, for example, skips unless immediateRefresh is set.
        if (updateCount % 15 == 0 || immediateRefresh) {
            immediateRefresh = false;

            if (commandNodeManager != null) {

                int et = commandNodeManager.stats_energyTotalVal;
                float ep = commandNodeManager.stats_energyProductionVal;
                float eu = commandNodeManager.stats_energyUseVal;

                int at = commandNodeManager.stats_acTotalVal;
                float ap = commandNodeManager.stats_acProductionVal;
                float au = commandNodeManager.stats_acUseVal;

                energyTotal.text = et.ToString();
                // Production and use show one decimal place, e.g. 3.14 becomes "3.1", while the
                // integer totals have no decimals.
                energyProduction.text = string.Format("{0:F1}", ep);
                energyUse.text = string.Format("{0:F1}", eu);

                energyTotalGraph.SetData(commandNodeManager.miniGraph_energyTotalData);
                energyProductionGraph.SetData(commandNodeManager.miniGraph_energyProductionData);
                energyUseGraph.SetData(commandNodeManager.miniGraph_energyUseData);

                acTotal.text = at.ToString();
                acProduction.text = string.Format("{0:F1}", ap);
                acUse.text = string.Format("{0:F1}", au);

                acTotalGraph.SetData(commandNodeManager.miniGraph_acTotalData);
                acProductionGraph.SetData(commandNodeManager.miniGraph_acProductionData);
                acUseGraph.SetData(commandNodeManager.miniGraph_acUseData);
            }
        }
        updateCount++;
	}
}
