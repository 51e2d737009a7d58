namespace MirPlugin.Event
{
    /// <summary>
    /// Members carry no explicit values, so each slot number is its declaration position counted
    /// from zero. Inserting, removing or reordering a member shifts every later slot, so new
    /// entries belong at the end.
    /// </summary>
    public enum AttributePositionEnum
    {
        #region 基础属性条状态属性
        /// <summary>
        /// 当前生命值
        /// </summary>
        Human_HP,

        /// <summary>
        /// 最大生命值
        /// </summary>
        Human_HP2,

        /// <summary>
        /// 当前魔法
        /// </summary>
        Human_MP,

        /// <summary>
        /// 最大魔法
        /// </summary>
        Human_MP2,

        /// <summary>
        /// 当前防御力
        /// </summary>
        Human_AC,

        /// <summary>
        /// 最大防御力
        /// </summary>
        Human_AC2,

        /// <summary>
        /// 当前魔御
        /// </summary>
        Human_MAC,

        /// <summary>
        /// 最大魔御
        /// </summary>
        Human_MAC2,

        /// <summary>
        /// 当前攻击速度
        /// </summary>
        Human_DC,

        /// <summary>
        /// 最大攻击速度
        /// </summary>
        Human_DC2,

        /// <summary>
        /// 当前魔法速度(智力）
        /// </summary>
        Human_MC,

        /// <summary>
        /// 最大魔法速度
        /// </summary>
        Human_MC2,

        /// <summary>
        /// 当前道术速度(精神力）
        /// </summary>
        Human_SC,

        /// <summary>
        /// 最大道术速度
        /// </summary>
        Human_SC2,

        /// <summary>
        /// 当前负重
        /// </summary>
        Human_KnapsackWeight,

        /// <summary>
        /// 最大负重
        /// </summary>
        Human_KnapsackWeight2,

        /// <summary>
        /// 身上当前负重 
        /// </summary>
        Human_DressWeight,

        /// <summary>
        /// 身上最大负重
        /// </summary>
        Human_DressWeight2,

        /// <summary>
        /// 手上当前负重
        /// </summary>
        Human_HandWeight,

        /// <summary>
        /// 手上最大负重
        /// </summary>
        Human_HandWeight2,
        #endregion 基础属性条状态属性

        #region 扩展属性

        /// <summary>
        /// 生命回复属性
        /// </summary>
        Human_HealthRecover,

        /// <summary>
        /// 魔法回复属性
        /// </summary>
        Human_SpellRecover,

        /// <summary>
        /// 毒物躲避属性
        /// </summary>
        Human_AntiPoison,

        /// <summary>
        /// 中毒回复属性
        /// </summary>
        Human_PoisonRecover,

        /// <summary>
        /// 魔法躲避属性
        /// </summary>
        Human_AntiMagic,

        /// <summary>
        /// 幸运属性
        /// </summary>
        Human_Luck,

        /// <summary>
        /// 攻速属性的
        /// </summary>
        Human_HitSpeed,

        /// <summary>
        /// 传送戒指
        /// </summary>
        Human_Teleport,

        /// <summary>
        /// 麻痹戒指
        /// </summary>
        Human_Paralysis,

        /// <summary>
        /// 解麻痹戒指
        /// </summary>
        Human_UnParalysis,

        /// <summary>
        /// 复活戒指
        /// </summary>
        Human_Revival,

        /// <summary>
        /// 防复活戒指
        /// </summary>
        Human_UnRevival,

        /// <summary>
        /// 烈火戒指
        /// </summary>
        Human_FlameRing,

        /// <summary>
        /// 治愈戒指
        /// </summary>
        Human_RecoveryRing,

        /// <summary>
        /// 灵魂戒指
        /// </summary>
        Human_AngryRing,

        /// <summary>
        /// 魔法盾戒指
        /// </summary>
        Human_MagicShield,

        /// <summary>
        /// 防魔法盾戒指
        /// </summary>
        Human_UnMagicShield,

        /// <summary>
        /// 力量戒指
        /// </summary>
        Human_MuscleRing,

        /// <summary>
        /// 修炼手镯
        /// </summary>
        Human_FastTrain,

        /// <summary>
        /// 极品项链
        /// </summary>
        Human_ProbeNecklace,

        /// <summary>
        /// 瞬移戒指
        /// </summary>
        Human_GuildMove,

        /// <summary>
        /// 修改气血，面板看到的是 BUFF物品:内功属性;//内功
        /// </summary>
        Human_pirit,

        /// <summary>
        /// 双攻时装：时装加攻攻击
        /// </summary>
        Human_SupermanItem,

        /// <summary>
        /// 双攻时装：增加经验比率
        /// </summary>
        Human_ExpItem,

        /// <summary>
        /// 双攻时装：时装杀出怪物经验
        /// </summary>
        Human_PowerItem,

        /// <summary>
        /// 神佑戒指
        /// </summary>
        Human_NoDropItem,

        /// <summary>
        /// 不爆装备
        /// </summary>
        Human_NoDropUseItem,

        #endregion 扩展属性

        /// <summary>
        /// Spare slots with no fixed meaning. They follow the named members, so they number on
        /// directly after the last named attribute and stay stable only while nothing is inserted
        /// above them.
        /// </summary>
        Human_NewValue1,
        Human_NewValue2,
        Human_NewValue3,
        Human_NewValue4,
        Human_NewValue5,
        Human_NewValue6,
        Human_NewValue7,
        Human_NewValue8,
        Human_NewValue9,
        Human_NewValue10,
        Human_NewValue11,
        Human_NewValue12,
        Human_NewValue13,
        Human_NewValue14,
        Human_NewValue15,
        Human_NewValue16,
        Human_NewValue17,
        Human_NewValue18,
        Human_NewValue19,
        Human_NewValue20,
        Human_NewValue21,
        Human_NewValue22,
        Human_NewValue23,
        Human_NewValue24,
        Human_NewValue25,
        Human_NewValue26,
        Human_NewValue27,
        Human_NewValue28,
        Human_NewValue29,
        /// <summary>
        /// The trailing comma is allowed by C# and lets a further spare slot be appended without
        /// touching this line.
        /// </summary>
        Human_NewValue30,
    }

    /// <summary>
    /// Values are offset by 2000 so these effect numbers stay apart from the attribute slots above,
    /// which count up from zero and stay well below that offset. For example, Metal is 4 + 2000 =
    /// 2004. Keep the offset when adding effects so the two ranges never collide.
    /// </summary>
    public enum AttributeStruckPosition
    {
        #region 相克
        /// <summary>
        /// 吸血攻击
        /// </summary>
        ResistDrawHP = 1 + 2000,

        /// <summary>
        /// 吸魔攻击
        /// </summary>
        ResistDrawMP = 2 + 2000,

        /// <summary>
        /// 储色护罩吸收
        /// </summary>
        AbsorptionShield = 3 + 2000,

        /// <summary>
        /// 金克木
        /// </summary>
        Metal = 4 + 2000,

        /// <summary>
        /// 木克土
        /// </summary>
        Wood = 5 + 2000,

        /// <summary>
        /// 水克火
        /// </summary>
        Water = 6 + 2000,

        /// <summary>
        /// 火克金
        /// </summary>
        Fire = 7 + 2000,

        /// <summary>
        /// 土克水
        /// </summary>
        Earth = 8 + 2000,

        /// <summary>
        /// 金刚：削弱防御力
        /// </summary>
        Armor = 9 + 2000,

        /// <summary>
        /// 金刚：增加躲避
        /// </summary>
        Parry = 10 + 2000,

        /// <summary>
        /// 金刚：增加闪避
        /// </summary>
        Dodge = 11 + 2000,

        /// <summary>
        /// 金刚：魔法复制
        /// </summary>
        MagicResistance = 12 + 2000,

        /// <summary>
        /// 王之盾：王的护卫，对boss伤害削弱10%
        /// </summary>
        ResistBoss = 13 + 2000,
        #endregion 相克

    }
}
