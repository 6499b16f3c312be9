/* abmovemgr.js: the move-manager script of the common controls, registered by
   WebResourceManager.RegisterCommonScriptResource for EResourceScript.MoveManager. No control of
   the code asks for that flag or writes a call to a move-manager function, so it holds none. */
