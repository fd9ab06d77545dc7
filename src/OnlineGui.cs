/*
 * Polls network, lobby and player state every frame to drive the online menu's display. The
 * lobby-type panel shows only while in a lobby and not offline, with the public or private label
 * and, when the state is CS_SERVER, the buttons to switch type. The connecting indicator keeps
 * spinning regardless. When the player count changes, four input-hint icons are updated to match
 * the input types players use.
 */
using UnityEngine;
using Ralritor.Infrastructure;

public class OnlineGui : MonoBehaviour {

        [SerializeField] private GameObject _lobbyTypeDisplay;
        [SerializeField] private GameObject _switchLobbyTypeButtons;
        [SerializeField] private GameObject _roomTypeTextPrivate;
        [SerializeField] private GameObject _roomTypeTextPublic;
        [SerializeField] private GameObject _connectingIndicator;

        [SerializeField] private Ralritor.InputIcon _createLobbyInputIcon;
        [SerializeField] private Ralritor.InputIcon _joinLobbyInputIcon;
        [SerializeField] private Ralritor.InputIcon _inviteFriendInputIcon;
        [SerializeField] private Ralritor.InputIcon _roomTypeInputIcon;

        /// <summary>
        /// Player count seen at the last icon update; it starts at 0, so icons are first updated
        /// once a player exists.
        /// </summary>
        private int playersActive;

        private void Update() {
                updateUI();
        }

        private void updateUI() {
                // The lobby display needs network services, an active lobby and a network state
                // other than OFFLINE; otherwise it is hidden.
                if (Environment.NetworkServices != null && Environment.NetworkServices.IsInLobby && ManualSingleton<NetworkManager>.Instance.CurrentNetworkState != NetworkManager.NetworkState.OFFLINE) {
                        _lobbyTypeDisplay.gameObject.SetActive(true);

                        // Any lobby type other than Public shows the private label, so exactly one
                        // of the two labels is active.
                        _roomTypeTextPrivate.gameObject.SetActive(Environment.NetworkServices.LobbyType != LobbyTypes.Public);
                        _roomTypeTextPublic.gameObject.SetActive(Environment.NetworkServices.LobbyType == LobbyTypes.Public);
                        if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER) {
                                _switchLobbyTypeButtons.SetActive(true);
                        }
                        else {
                                _switchLobbyTypeButtons.SetActive(false);
                        }
                }
                else {
                        _lobbyTypeDisplay.gameObject.SetActive(false);
                }

                // Turns about the z axis at 100 degrees per second in the negative direction,
                // scaled by frame time so speed does not depend on frame rate.
                _connectingIndicator.transform.Rotate(new Vector3(0, 0, 1), Time.deltaTime * -100);

                // Icons are refreshed only when the count changes, not every frame.
                if (ManualSingleton<PlayerManager>.Instance.Players.Length != this.playersActive) {
                        this.playersActive = ManualSingleton<PlayerManager>.Instance.Players.Length;

                        if (ManualSingleton<PlayerManager>.Instance.AreBothInputTypesInUse()) {
                                // With keyboard and controller players both present, each icon is
                                // told to show all available input types.
                                _createLobbyInputIcon.ShowAvailableInputTypes(2f);
                                _joinLobbyInputIcon.ShowAvailableInputTypes(2f);
                                _inviteFriendInputIcon.ShowAvailableInputTypes(2f);
                                _roomTypeInputIcon.ShowAvailableInputTypes(2f);
                        }
                        else {
                                // Otherwise any icon animation stops and each icon shows Keyboard
                                // if any player uses a keyboard, else Controller.
                                _createLobbyInputIcon.StopAnimation();
                                _createLobbyInputIcon.InputType = (ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard)) ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller;
                                _joinLobbyInputIcon.StopAnimation();
                                _joinLobbyInputIcon.InputType = (ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard)) ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller;
                                _inviteFriendInputIcon.StopAnimation();
                                _inviteFriendInputIcon.InputType = (ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard)) ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller;
                                _roomTypeInputIcon.StopAnimation();
                                _roomTypeInputIcon.InputType = (ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard)) ? Ralritor.InputType.Keyboard : Ralritor.InputType.Controller;
                        }
                }
        }
}
