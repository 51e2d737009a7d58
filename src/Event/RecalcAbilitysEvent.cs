/*
 * Re-applies cached attributes whenever the native engine recalculates an object's abilities. For
 * race codes 0 and 1 it reads the ability block and the name. Then, inside
 * AttributePosition.UpdateBag, it queries cached attributes with types 0–1000 and writes each one
 * defined in AttributePositionEnum through its position action. Errors are logged as warnings, and
 * the previous native handler is called afterwards whenever one exists.
 */
using System;
using System.Linq;

namespace MirPlugin.Event
{
    public class RecalcAbilitysEvent : IDisposable
    {
        public MirEvent<ObjectAction> RecalcAbilitys;

        public RecalcAbilitysEvent()
        {
            RecalcAbilitys = new MirEvent<ObjectAction>(OutDLL.GetStopRecalcAbilitysEvent(), RecalcAbilitysMessage);
        }

        /// <summary>
        /// Skips pairs where both values are zero. If the action can read a current value, the new
        /// value is Merge(current, value1, value2); otherwise value1 alone is written. Either way
        /// it is truncated to int before Set.
        /// </summary>
        private void SetValue(IntPtr basePtr,IntPtr currentPtr,AttributePositionEnum etype,decimal value1 ,decimal value2)
        {
            if(value1 == value2 && value1 == 0)
                return;
            AttributePositionAction positionAction = AttributePosition.Instance.GetAttributePositionAction(etype);
            if (positionAction != null)
            {
                var value = positionAction.Get(basePtr, currentPtr);
                if (value.HasValue)
                {
                    LogHelper.Debug(string.Concat("change RecalcAbilitysEvent SetValue,item:", etype.ToString(), ",value:", value));
                    value1 = AttributePosition.Merge(value.Value, value1, value2);
                }
                LogHelper.Debug(string.Concat("change RecalcAbilitysEvent SetValue,item:", etype.ToString(), ",value:", value1,",type:",positionAction.DataType));
                positionAction.Set(basePtr, currentPtr, (int)value1);
            }
            else
            {
                LogHelper.Debug("not find type by " + etype.ToString());
            }
        }

        public bool RecalcAbilitysMessage(IntPtr baseObject)
        {
            byte btRaceServer = OutDLL.TBaseObject_btRaceServer(baseObject);
            if (btRaceServer == 0 || btRaceServer == 1)
            {
                try
                {
                    var userCurrentP = OutDLL.TBaseObject_WAbility(baseObject);
                    string userName = OutDLL.TBaseObject_sCharName(baseObject);
                    AttributePosition.Instance.UpdateBag(baseObject, userName, (o, u) =>
                    {
                        var attributes = UserAttributeCacheFactory.Instance.QueryAttritube(o, u, (s) => s.attrType >= 0 && s.attrType < 1001);
                        if (attributes != null)
                        {
                            var type = typeof(AttributePositionEnum);
                            foreach (var p in from s in attributes where Enum.IsDefined(type, s.Key) select s)
                            {
                                SetValue(baseObject, userCurrentP, (AttributePositionEnum)p.Key, p.Value.Item1, p.Value.Item2);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.Warn("RecalcAbilitysMessage,ex:" + ex.Message);
                    LogHelper.Warn(ex.StackTrace);
                }
            }
            // Chains to the previously installed handler for every object, human or not, even
            // after an exception; with no handler it reports true.
            if (RecalcAbilitys != null && RecalcAbilitys.OldEvent != null)
            {
                return RecalcAbilitys.OldEvent(baseObject);
            }
            return true;
        }

        public void Dispose()
        {
            if (this.RecalcAbilitys != null)
            {
                this.RecalcAbilitys.Dispose();
            }
        }
    }
}
