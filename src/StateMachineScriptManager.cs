using UnityEngine;

/// <summary>
/// Holder for the state scripts of a StateMachine. The scripts sit on the same GameObject and the
/// StateMachine collects them itself (RebuildScriptList), so this component carries no logic.
/// </summary>
public class StateMachineScriptManager : MonoBehaviour
{
}
