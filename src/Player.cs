/*
 * Holds one participant's name, input source, device index, character, slot number and score,
 * serialisable for Unity. The copy constructor copies name, input type, device and number but
 * neither CharacterDefinition nor Score, and IsLocal counts every input type except Remote as
 * local.
 */
using System;
using Ralritor;

[Serializable]
public class Player 
{
	public string Name;
    public InputType InputType;
    public int DeviceNumber;
    public CharacterDefinition CharacterDefinition;
    public int Number;
	public int Score;

    public Player() { }

	public Player(string name, InputType inputType,int number)
	{
		Name = name;
		InputType = inputType;
        Number = number;        
	}

    public Player(string name, int deviceNumber, int playerNumber)
    {
        Name = name;
        InputType = InputType.Keyboard;
        DeviceNumber = deviceNumber;
        Number = playerNumber;
    }


	public Player(Player  player)
	{
		Name = player.Name;
		InputType = player.InputType;
		DeviceNumber = player.DeviceNumber;
		Number = player.Number;
	}

	public bool IsLocal
	{
		get { return InputType != InputType.Remote; }
	}

}
