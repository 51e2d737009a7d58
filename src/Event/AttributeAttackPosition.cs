namespace MirPlugin.Event
{
    /// <summary>
    /// Every entry has an explicit code from 1001 to 1031, so reordering entries keeps their
    /// values, and a new entry needs its own unused number. The weapon and skill entries follow
    /// AllDamageN = 1005 + N, e.g. AllDamage1 = 1006 and AllDamage19 = 1024. The five element
    /// entries take 1025 to 1029 in declaration order, and the last two, ArmorBreak and
    /// PierceThrough, take 1030 and 1031.
    /// </summary>
    public enum AttributeAttackPosition
    {
        /// <summary>
        /// 绘制HP值
        /// </summary>
        DrawHP = 1001,
        /// <summary>
        /// 绘制MP值
        /// </summary>
        DrawMP = 1002,
        /// <summary>
        /// Boss伤害
        /// </summary>
        BossDamage = 1003,
        /// <summary>
        /// 真伤
        /// </summary>
        RealDamage = 1004,
        /// <summary>
        /// 输出类伤害
        /// </summary>
        AllDamage = 1005,
        /// <summary>
        /// 爪
        /// </summary>
        AllDamage1 = 1006,
        /// <summary>
        /// 剑
        /// </summary>
        AllDamage2 = 1007,
        /// <summary>
        /// 刀
        /// </summary>
        AllDamage3 = 1008,
        /// <summary>
        /// 锁链
        /// </summary>
        AllDamage4 = 1009,
        /// <summary>
        /// 拳
        /// </summary>
        AllDamage5 = 1010,
        /// <summary>
        /// 枪
        /// </summary>
        AllDamage6 = 1011,
        /// <summary>
        /// 锤
        /// </summary>
        AllDamage7 = 1012,
        /// <summary>
        /// 伏魔刀，死神刀
        /// </summary>
        AllDamage8 = 1013,
        /// <summary>
        /// 法术火球，杀必剑
        /// </summary>
        AllDamage9 = 1014,
        /// <summary>
        /// 地狱雷光核暴术
        /// </summary>
        AllDamage10 = 1015,
        /// <summary>
        /// 群法烈火 烈焰
        /// </summary>
        AllDamage11 = 1016,
        /// <summary>
        /// 群毒 三头
        /// </summary>
        AllDamage12 = 1017,
        /// <summary>
        /// 疾光电影
        /// </summary>
        AllDamage13 = 1018,
        /// <summary>
        /// 雷迅
        /// </summary>
        AllDamage14 = 1019,
        /// <summary>
        /// 暴雷1
        /// </summary>
        AllDamage15 = 1020,
        /// <summary>
        /// 暴雷2
        /// </summary>
        AllDamage16 = 1021,
        /// <summary>
        /// 暴雷3
        /// </summary>
        AllDamage17 = 1022,
        /// <summary>
        /// 狂雷4
        /// </summary>
        AllDamage18 = 1023,
        /// <summary>
        /// 本职
        /// </summary>
        AllDamage19 = 1024,
        /// <summary>
        /// 金克木
        /// </summary>
        Metal = 1025,
        /// <summary>
        /// 木克土
        /// </summary>
        Wood = 1026,
        /// <summary>
        /// 土克水
        /// </summary>
        Water = 1027,
        /// <summary>
        /// 火克金
        /// </summary>
        Fire = 1028,
        /// <summary>
        /// 水克火
        /// </summary>
        Earth = 1029,
        /// <summary>
        /// 破甲伤害
        /// </summary>
        ArmorBreak = 1030,
        /// <summary>
        /// 穿透比例增加
        /// </summary>
        PierceThrough = 1031
    }
}
