// A game's part: reads its settings, signs in (registering the name when that fails), prints the
// profile and the wallet balance, and sends the app-open report.
// Usage: Example <settings file> <user name> <password>
using System;
using System.IO;
using com.caldalio.caldalioSDK;
using UnityEngine;

var game = new MonoBehaviour();
CaldalioSDK.Init(game, File.ReadAllText(args[0]));
PROFILE profile = null;
CaldalioSDK.login(args[1], args[2], (ok, p) => profile = p);
if (profile == null) CaldalioSDK.regAcount(args[1], args[2], (ok, p) => profile = p);
if (profile == null) { Console.WriteLine("sign-in failed"); return; }
Console.WriteLine($"profile: id {profile.UserID}, name {profile.UserName}, status {profile.Status}");
game.StartCoroutine(CaldalioSDK.requesCaldalio(profile.UserName, wallet => Console.WriteLine("balance: " + wallet.Balance)));
CaldalioSDK.send_provide_id();
