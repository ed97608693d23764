// The host's part: loads the plug-in as BepInEx does.
using System.Reflection;
using BepInEx.Bootstrap;

Chainloader.LoadPlugin(Assembly.Load("Ashbringer"));
