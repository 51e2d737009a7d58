/*
 * Hooks the native login and make-ghost events. Each handler calls OfflineUser on the attribute
 * cache for that object, logs any exception instead of throwing, and then hands control to the
 * handler that was installed before, returning its result.
 */
using System;

namespace MirPlugin.Event

{
  public class UserAttributeEvent:IDisposable
  {
    public MirEvent<ObjectAction> UserLogin;
    public MirEvent<ObjectAction> BaseObjectMakeGhost;
    public UserAttributeEvent()
    {
      // Each MirEvent keeps the prior handler in OldEvent, and Dispose releases both.
      UserLogin = new MirEvent<ObjectAction>(OutDLL.GetUserLogin1Event(), new ObjectAction(UserLoginEvent));
      BaseObjectMakeGhost = new MirEvent<ObjectAction>(OutDLL.GetBaseObjectMakeGhostEvent(), new ObjectAction(BaseObjectMakeGhostEvent));
    }
    public bool UserLoginEvent(IntPtr baseObject)
    {
      try
      {
        var userName = OutDLL.TBaseObject_sCharName(baseObject);
        UserAttributeCacheFactory.Instance.OfflineUser(baseObject, userName);
        LogHelper.Debug($"human online h:{baseObject},p:{userName}");
      }
      catch (Exception ex)
      {
        LogHelper.Warn("login,ex: " + ex.Message);
      }
      // With no prior handler, returns true.
      if (UserLogin != null && UserLogin.OldEvent != null)
        return UserLogin.OldEvent(baseObject);
      return true;
    }
    public bool BaseObjectMakeGhostEvent(IntPtr baseObject)
    {
      var raceServer = OutDLL.TBaseObject_btRaceServer(baseObject);
      // Only race values 0 and 1 touch the cache. Other objects go straight to the prior handler.
      if (raceServer == 0 || raceServer == 1)
      {
        try
        {
          var userName = OutDLL.TBaseObject_sCharName(baseObject);
          UserAttributeCacheFactory.Instance.OfflineUser(baseObject, userName);
          LogHelper.Debug($"human offline h:{baseObject},p:{userName}");
        }
        catch (Exception ex)
        {
          LogHelper.Warn("login,ex: " + ex.Message);
        }
      }
      if (BaseObjectMakeGhost != null && BaseObjectMakeGhost.OldEvent != null)
        return BaseObjectMakeGhost.OldEvent(baseObject);
      return true;
    }
    public void Dispose()
    {
      if (UserLogin != null) UserLogin.Dispose();
      if (BaseObjectMakeGhost != null) BaseObjectMakeGhost.Dispose();
    }
  }
}
