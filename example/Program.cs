// The start: does the engine's part (the scene's DoozyUI object and the boot object with Toolbox),
// then pays to play a level as a level button's state machine would.
using System;
using UnityEngine;

var doozyUI = new GameObject("DoozyUI");
doozyUI.AddComponent<Canvas>();
doozyUI.AddComponent<RectTransform>();
new GameObject("Boot").AddComponent<Toolbox>();

var user = Singleton<Toolbox>.Shared.User;
var levelButton = new GameObject("LevelButton").AddComponent<PlayMakerFSM>();
Console.WriteLine("[Example] Content: " + user.GetContentTitle());
Console.WriteLine("[Example] Tickets before: " + user.playTickets);
user.PayToPlay(levelButton);
Console.WriteLine("[Example] Tickets after: " + user.playTickets);
Console.WriteLine("[Example] Level button received: " + string.Join(", ", levelButton.events));
