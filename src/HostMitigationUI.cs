/*
 * Shows host-loss status. ServerLost sets "finding host" texts, shows the connecting container and
 * starts a spinner. ServerFound swaps in the connected container and its texts. The spinner
 * re-tweens itself each second for as long as the connecting container stays active in the
 * hierarchy, so hiding it, or the whole panel, ends the loop.
 */
using UnityEngine;

public class HostMitigationUI : MonoBehaviour {
    
    
    [SerializeField]
    private TextMesh _statusTitleUI;
    
    [SerializeField]
    private TextMesh _statusBodyUI;
    
    [SerializeField]
    private GameObject _connectingIndicator;
    
    [SerializeField]
    private GameObject _connectingIndicatorContainer;
    
    [SerializeField]
    private GameObject _connectedIndicatorContainer;
    
    /// <summary>
    /// This stays set for each tween pass, so repeated ServerLost calls do not start overlapping
    /// spins.
    /// </summary>
    private bool indicatorIsSpinning;
    
    public void ServerLost()
    {
        _statusTitleUI.text = Ralritor.Localisation.LocalisedText("hostmitigation_hosthasleft");
        _statusBodyUI.text = Ralritor.Localisation.LocalisedText("host_mitigation_findingnewhost");
        _connectedIndicatorContainer.gameObject.SetActive(false);
        _connectingIndicatorContainer.gameObject.SetActive(true);
        MakeConnectingIndicatorSpin();
    }
    
    public void ServerFound()
    {
        _statusTitleUI.text = Ralritor.Localisation.LocalisedText("host_mitigation_newserverfound");
        _statusBodyUI.text = Ralritor.Localisation.LocalisedText("host_mitigation_restartinggame");
        _connectedIndicatorContainer.gameObject.SetActive(true);
        _connectingIndicatorContainer.gameObject.SetActive(false);
    }
    
    private void MakeConnectingIndicatorSpin()
    {
        if(!indicatorIsSpinning)
        {
            indicatorIsSpinning = true;
            _connectingIndicator.gameObject.transform.localRotation = new Quaternion();
            Vector3 rotateTo = Vector3.zero;
            // Each pass tweens to a z angle of 180 degrees plus the z component read back from the
            // reset rotation, over one second, and then IndicatorSpinOnComplete decides whether to
            // go again.
            rotateTo.z = _connectingIndicator.gameObject.transform.localRotation.z + 180.0f;
            LTDescr rotateTween = LeanTween.rotateLocal(_connectingIndicator.gameObject, rotateTo, 1.0f);
            rotateTween.setOnComplete(IndicatorSpinOnComplete);
        }
    }
    
    private void IndicatorSpinOnComplete()
    {
        // The loop stops once the connecting container is hidden. The flag is cleared, so a new
        // ServerLost call starts the spin again.
        indicatorIsSpinning = false;
        if( _connectingIndicatorContainer.gameObject.activeInHierarchy )
        {
            MakeConnectingIndicatorSpin();
        }
    }
    
        
}
