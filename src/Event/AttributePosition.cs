/*
 * Loads attribute lookup tables from the database and config into a shared instance, reads a game
 * object's equipment slots from native memory, and rebuilds the item-derived attributes in the
 * user attribute cache. The constructor runs the boss, position, index-detail, custom-map and
 * event-detail loads in turn, then reads the slot sizes and offsets that the memory readers use.
 * Register or Clean must run before Instance is used. UpdateBag ties the parts together: it reads
 * the equipment, turns inlays, slot indexes and custom values into detail rows, sums them,
 * replaces the type-0 cache entries, runs the callback, and raises events for attributes that
 * changed.
 */
using MirPlugin.Data;
using MirPlugin.Event.UserAttributeCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;

namespace MirPlugin.Event
{
  public class AttributePosition
  {
    /// <summary>
    /// Stays null until Register or Clean has run.
    /// </summary>
    public static AttributePosition Instance { get; private set; }
    public Dictionary<string, BossAttribute> BossMap { get; private set; }
    private Dictionary<AttributePositionEnum, AttributePositionAction> AttributePositionMap = new Dictionary<AttributePositionEnum, AttributePositionAction>();
    private Dictionary<int, IEnumerable<AttributeIdxDetail>> AttributeIdxDetailMap = new Dictionary<int, IEnumerable<AttributeIdxDetail>>();
    private Dictionary<int, IEnumerable<int>> AttributeCustomMap = new Dictionary<int, IEnumerable<int>>();
    private Dictionary<int, string> AttributeEventDetailMap = new Dictionary<int, string>();
    /// <summary>
    /// Adds the increment and a truncated percentage of the base to the base. For example, base
    /// 250, inc 10 and mul 20 give 250 + 10 + 50 = 310.
    /// </summary>
    public static decimal Merge(decimal baseValue, decimal incValue, decimal mulValue)
    {
      return baseValue + MergeNotBase(baseValue, incValue, mulValue);
    }
    public static decimal MergeNotBase(decimal baseValue, decimal incValue, decimal mulValue)
    {
      // The cast to int drops the fraction. Base 33 with mul 10 gives 3.3, which becomes 3.
      mulValue = mulValue == 0 || baseValue == 0 ? 0 : (int)(baseValue * mulValue / 100);
      incValue += mulValue;
      return incValue;
    }
    /// <summary>
    /// Applies the percentage to the increment itself, without truncation. Inc 15 with mul 10 gives
    /// 16.5.
    /// </summary>
    public static decimal Merge(decimal incValue, decimal mulValue)
    {
      mulValue = mulValue == 0 || incValue == 0 ? 0 : incValue * mulValue / 100;
      incValue += mulValue;
      return incValue;
    }
    /// <summary>
    /// A missing key returns null. The warning is logged only when the whole map is null.
    /// </summary>
    public AttributePositionAction GetAttributePositionAction(AttributePositionEnum value)
    {
      if (AttributePositionMap != null && AttributePositionMap.ContainsKey(value))
      {
        return AttributePositionMap[value];
      }
      else if (AttributePositionMap == null)
      {
        LogHelper.Warn("AttributePositionMap is null");
        return null;
      }
      return null;
    }
    /// <summary>
    /// The map is keyed by MapID, so this returns the IDs linked to a map ID. It returns an empty
    /// array rather than null when nothing matches.
    /// </summary>
    public IEnumerable<int> GetAttributeCustom(int value)
    {
      if (AttributeCustomMap != null && AttributeCustomMap.ContainsKey(value))
      {
        return AttributeCustomMap[value];
      }
      else if (AttributeCustomMap == null)
      {
        LogHelper.Warn("AttributeCustomMap is null");
        return new int[0];
      }
      return new int[0];
    }
    public string GetAttributeEventDetail(int value)
    {
      if (AttributeEventDetailMap != null && AttributeEventDetailMap.ContainsKey(value))
      {
        return AttributeEventDetailMap[value];
      }
      else if (AttributeEventDetailMap == null)
      {
        LogHelper.Warn("AttributeEventDetailMap is null");
        return string.Empty;
      }
      return string.Empty;
    }
    /// <summary>
    /// Returns null when there is no entry. UpdateBag replaces that null with an empty array.
    /// </summary>
    public IEnumerable<AttributeIdxDetail> GetAttributeIdxDetail(int value)
    {
      if (AttributeIdxDetailMap != null && AttributeIdxDetailMap.ContainsKey(value))
      {
        return AttributeIdxDetailMap[value];
      }
      else if (AttributeIdxDetailMap == null)
      {
        LogHelper.Warn("AttributeIdxDetailMap is null");
        return null;
      }
      return null;
    }
    /// <summary>
    /// Parses "a,b" into (true, a, b), so "3,8" gives (true, 3, 8). Any other count of parts is
    /// handed whole to ConvertInt and used for both numbers, so "5" gives (true, 5, 5). An empty or
    /// null string gives (false, 0, 0).
    /// </summary>
    private Tuple<bool, int, int> SpConfigOffset(AttributePositionEnum item, string config)
    {
      int first = 0, second = 0;
      if (!string.IsNullOrEmpty(config))
      {
        var values = config.Split(',');
        if (values.Length == 2)
        {
          LogHelper.Debug("load AttributePosition,item:" + item.ToString() + ",value:" + config);
          first = ConfigHelper.ConvertInt(values[0]);
          second = ConfigHelper.ConvertInt(values[1]);
          return new Tuple<bool, int, int>(true, first, second);
        }
        else
        {
          var i = ConfigHelper.ConvertInt(config);
          return new Tuple<bool, int, int>(true, i, i);
        }
      }
      else
      {
        LogHelper.Warn("load AttributePosition,item:" + item.ToString() + ",value:" + config);
      }
      return new Tuple<bool, int, int>(false, 0, 0);
    }
    /// <summary>
    /// Rebuilds the shared instance from ConfigHelper.Instance, which reruns every database load.
    /// </summary>
    public void Clean()
    {
      Instance = new AttributePosition(ConfigHelper.Instance);
    }
    BossAttribute GetBossAttribute(string name)
    {
      return new BossAttribute { name = name };
    }
    public AttributePosition(IConfig getConfig)
    {
      LogHelper.Info("AttributePosition init");

      // A non-empty config list takes the place of the BossAttributes table. In both branches,
      // ToDictionary throws if a name appears twice.
      var boss_list_regex = getConfig.Get("boss_list_regex");
      string sql = string.Empty;
      if (!string.IsNullOrEmpty(boss_list_regex))
      {
        var data = boss_list_regex.Split(',');
        BossMap = data?.Select(s => GetBossAttribute(s))?.ToDictionary(s => s.name);
      }
      else
      {
        sql = "select name from BossAttributes where isactive=1";
        BossMap = SqlFactory.Instance.Reader<BossAttribute>(sql, (IntPtr seg, BossAttribute o) => {
          int i = 0;
          o.name = SqlFactory.Instance.ConvertString(seg, i++);
        }).ToDictionary(s => s.name);
      }
      LogHelper.Info($"load boss list count :({(BossMap == null ? 0 : BossMap.Count)})");

      sql = "select id,eType,attroffset,currentAttrOffset,dataType,HandleOffset from AttributePositions where isactive=1";
      // Keyed by eType, so two active rows with the same eType make ToDictionary throw.
      AttributePositionMap = SqlFactory.Instance.Reader<AttributePositionAction>(sql, (IntPtr seg, AttributePositionAction o) => {
        int i = 0;
        o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
        o.EnumType = (AttributePositionEnum)SqlFactory.Instance.ConvertInt(seg, i++);
        o.HumanOffset = SqlFactory.Instance.ConvertInt(seg, i++);
        o.CurrentHumanOffset = SqlFactory.Instance.ConvertInt(seg, i++);
        o.DataType = SqlFactory.Instance.ConvertInt(seg, i++);
        o.HandleOffset = SqlFactory.Instance.ConvertInt(seg, i++);
        // A current offset of zero or less falls back to the base HumanOffset.
        if (o.CurrentHumanOffset <= 0)
        {
          o.CurrentHumanOffset = o.HumanOffset;
        }
      }).ToDictionary(s => s.EnumType);
      LogHelper.Info("load AttributePositions count (" + AttributePositionMap.Count + ")");

      sql = "select ID,Type,Value,ValueType from AttributeIdxDetail where isactive=1";
      AttributeIdxDetailMap = SqlFactory.Instance.Reader<AttributeIdxDetail>(sql, (IntPtr seg, AttributeIdxDetail o) => {
        int i = 0;
        o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
        o.Type = SqlFactory.Instance.ConvertInt(seg, i++);
        o.Value = SqlFactory.Instance.ConvertInt(seg, i++);
        o.ValueType = SqlFactory.Instance.ConvertInt(seg, i++);
      }).GroupBy(s => s.ID).ToDictionary(s => s.Key, s => s.Select(t => t));
      LogHelper.Info("load AttributeIdxDetailMap count (" + AttributeIdxDetailMap.Count + ")");

      sql = "select id,MapID from AttributeCustomMap where isactive=1";
      this.AttributeCustomMap = SqlFactory.Instance.Reader<AttributeCustomMap>(sql, (IntPtr seg, AttributeCustomMap o) => {
        int i = 0;
        o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
        o.MapID = SqlFactory.Instance.ConvertInt(seg, i++);
      }).GroupBy(s => s.MapID).ToDictionary(s => s.Key, s => s.Select(t => t.ID));
      LogHelper.Info("load AttributeCustomMap count (" + AttributeCustomMap.Count + ")");

      sql = "select id,Event from AttributeEventDetail where isactive=1";
      AttributeEventDetailMap = SqlFactory.Instance.Reader<AttributeEventDetail>(sql, (IntPtr seg, AttributeEventDetail o) => {
        int i = 0;
        o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
        o.Event = SqlFactory.Instance.ConvertString(seg, i++);
      }).ToDictionary(s => s.ID, s => s.Event);
      LogHelper.Info("load AttributeEventDetailMap count (" + AttributeEventDetailMap.Count + ")");

      #region init sp config
      // These sizes and offsets drive every native memory read below.
      UserItemEquipLength = getConfig.Get("sp_UserItemEquipLength").IntegerWrapper();
      UserItemEquipSize = getConfig.Get("sp_UserItemEquipSize").IntegerWrapper();
      UserItemEquipIndex = getConfig.Get("sp_UserItemEquipIndex").IntegerWrapper();
      Item_NewValueOffset = getConfig.Get("sp_Item_NewValueOffset").IntegerWrapper();

      Item_CustomOffset = getConfig.Get("sp_Item_CustomOffset").IntegerWrapper();
      Item_InlayOffset = getConfig.Get("sp_Item_InlayOffset").IntegerWrapper();
      Item_NewValueSize = getConfig.Get("sp_Item_NewValueSize").IntegerWrapper();
      Item_CustomSize = getConfig.Get("sp_Item_CustomSize").IntegerWrapper();
      Item_InlaySize = getConfig.Get("sp_Item_InlaySize").IntegerWrapper();
      #endregion
    }
    int UserItemEquipLength { get; set; }
    int UserItemEquipSize { get; set; }
    int UserItemEquipIndex { get; set; }
    int Item_NewValueOffset { get; set; }
    int Item_CustomOffset { get; set; }
    int Item_InlayOffset { get; set; }
    int Item_NewValueSize { get; set; }
    int Item_CustomSize { get; set; }
    int Item_InlaySize { get; set; }

    /// <summary>
    /// Lazy iterator that walks UserItemEquipSize slots, each UserItemEquipLength bytes apart. The
    /// stored index is one-based: a stored 5 becomes EquipIndex 4, and zero or less marks an empty
    /// slot. Only custom entries with ValueIndex above 7 are kept.
    /// </summary>
    public IEnumerable<EquipItem> ReaderUserItemValue(IntPtr baseObject)
    {
      // If either setting is zero or less, nothing is yielded.
      if (UserItemEquipSize > 0 && UserItemEquipLength > 0)
      {
        var perAddr = OutDLL.TSmartObject_UseItems(baseObject);
        for (int i = 0; i < UserItemEquipSize; i++)
        {
          var equipIndex = Marshal.ReadInt32(perAddr, UserItemEquipIndex);
          if (equipIndex > 0)
          {
            equipIndex--;
            yield return new EquipItem
            {
              EquipIndex = equipIndex,
              Customs = GetCustom(perAddr).Where(s => s.ValueIndex > 7).ToArray(),
              Inlays = GetInlay(perAddr),
              NewValues = new short[Item_NewValueSize]
            };
          }
          // The pointer moves forward for empty slots too, which keeps each slot aligned.
          perAddr = IntPtr.Add(perAddr, UserItemEquipLength);
        }
      }
    }
    /// <summary>
    /// Reads Item_InlaySize 16-bit values placed 2 bytes apart. Positive values are made
    /// zero-based, so a raw 12 becomes 11 and a raw 0 stays 0.
    /// </summary>
    public short[] GetInlay(IntPtr addr)
    {
      // A size of zero also yields an empty array, through the loop.
      if (Item_InlayOffset < 0 || Item_InlaySize < 0) return new short[0];
      var items = new short[Item_InlaySize];
      var perInlayIndex = IntPtr.Add(addr, Item_InlayOffset);
      for (int j = 0; j < Item_InlaySize; j++)
      {
        items[j] = Marshal.ReadInt16(perInlayIndex, j * 2);
        if (items[j] > 0)
          items[j]--;
      }
      return items;
    }
    /// <summary>
    /// Same layout as GetInlay, but the values are returned without the decrement.
    /// </summary>
    public short[] GetNewValue(IntPtr addr)
    {
      if (Item_NewValueOffset < 0 || Item_NewValueSize < 0) return new short[0];
      var items = new short[Item_NewValueSize];
      var perNewValueIndex = IntPtr.Add(addr, Item_NewValueOffset);
      for (int j = 0; j < Item_NewValueSize; j++)
      {
        items[j] = Marshal.ReadInt16(perNewValueIndex, j * 2);
      }
      return items;
    }
    /// <summary>
    /// Reads consecutive EquipCustom structs, stepping by their marshalled size.
    /// </summary>
    public EquipCustom[] GetCustom(IntPtr addr)
    {
      if (Item_CustomSize < 0 || Item_CustomOffset < 0) return new EquipCustom[0];
      var items = new EquipCustom[Item_CustomSize];
      var custom = IntPtr.Add(addr, Item_CustomOffset);
      var len = Marshal.SizeOf(new EquipCustom());
      for (int j = 0; j < Item_CustomSize; j++)
      {
        items[j] = EquipCustom.Get(IntPtr.Add(custom, j * len));
      }
      return items;
    }
    public static void Register(IConfig getConfig)
    {
      Instance = new AttributePosition(getConfig);
    }
    public void UpdateBag(IntPtr BaseObject,string userName, Action<IntPtr, string> action)
    {
      var itemEquip = ReaderUserItemValue(BaseObject).ToList();
      if(itemEquip == null)
      {
        LogHelper.Warn("reader user item value error");
        return;
      }
      // Each slot contributes its inlays plus its own index. Zeros are dropped, so a slot stored
      // as 1 and inlays stored as 1 are skipped as well.
      IEnumerable<short> equipsIdx = itemEquip.SelectMany(s => (s.Inlays ?? new short[0]).Concat(new[] { (short)s.EquipIndex })).Where(s => s != 0);

      var equipAttrIdx = equipsIdx.SelectMany(s=> GetAttributeIdxDetail(s) ?? new AttributeIdxDetail[0]).Where(s=>s != null);

      // Each custom entry with a nonzero ValueIndex expands to one row per linked ID. The row
      // takes Type from that ID, and ValueType and Value from the custom entry. The query stays
      // lazy until it is grouped below.
      equipAttrIdx = equipAttrIdx.Concat(itemEquip.SelectMany(s=>s.Customs??new EquipCustom[0]).Where(s=>s.ValueIndex != 0)
        .SelectMany(s=> GetAttributeCustom(s.ValueIndex) ?? new int[0], (s,t)=>new AttributeIdxDetail {  Type = t,ValueType = s.Type,Value = s.Value }).Where(s=>s != null).Where(s=>s.Type != 0));

      // Snapshot of the type-0 entries with attrType above 10000, taken before the clear so the
      // later diff can find what changed.
      Func<UserAttrItem, bool> comp = s => s.type == 0 && s.attrType > 10000;
      var itemAttr = UserAttributeCacheFactory.Instance.QueryUserItem(BaseObject, userName, comp).ToList();
      // Every type-0 entry is removed, so attributes from unequipped items disappear before the
      // new sums are written.
      UserAttributeCacheFactory.Instance.CleanTypeValue(BaseObject, userName, s => s.type == 0);
      if (equipAttrIdx != null && equipAttrIdx.Any())
      {
        // Sums the values for each (Type, ValueType) pair. Two rows with Type 5, ValueType 1 and
        // values 10 and 15 become one row with 25, stored with a 365-day span.
        var details = equipAttrIdx.GroupBy(s => new
        {
          type = s.Type,
          valueType = s.ValueType
        }).Select(s => new AttributeIdxDetail
        {
          Type = s.Key.type,
          ValueType = s.Key.valueType,
          Value = s.Where(t => t != null).Sum(t => t.Value)
        }).OrderBy(s => s.Type);
        UserAttributeCacheFactory.Instance.Set(BaseObject, userName, 0, details, new TimeSpan(365, 0, 0, 0));
      }
      // The callback sees the cache already updated, and the diff is taken only after it returns.
      action(BaseObject, userName);
      //call then update effect
      var changeItemAttr = UserAttributeCacheFactory.Instance.QueryUserItem(BaseObject, userName, comp);
      // Entries in the new set that QueryAttrCompare finds in no old entry each raise GotoEvent
      // with their attrType.
      var diff = changeItemAttr.Except(itemAttr, new QueryAttrCompare()).ToList();
      foreach (var item in diff)
      {
        UserAttributeCacheFactory.GotoEvent(BaseObject, item.attrType);
      }
      // Zero-valued entries are removed last, after the events have fired.
      UserAttributeCacheFactory.Instance.DeleteItem(BaseObject, userName, s => s.value == 0);
    }
  }
}
