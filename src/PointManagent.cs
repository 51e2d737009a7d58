/*
 * Keeps per-user balances of named point types in SQLite tables, working through
 * SqlFactory.Instance. Register builds the single Instance, whose constructor loads PointType rows
 * and then PointService rows into name-keyed maps. Services are linked to their type by ID, so the
 * types must load first. Insert is the main path: it resolves the account name, reads the Account
 * balance and applies the service multiplier. It then writes PointAuditLog, optionally PointAudit,
 * and finally stores the new balance. InitAccount creates or rebuilds Account rows, and
 * UpdatePoint recomputes a balance from the audit ledger.
 */
using MirPlugin.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MirPlugin
{
    public class PointManagent
    {
        public static PointManagent Instance { get; private set; }

        /// <summary>
        /// The config argument is not used; construction needs SqlFactory.Instance to be registered
        /// already.
        /// </summary>
        public static void Register(IConfig getConfig)
        {
            Instance = new PointManagent();
        }
        /// <summary>
        /// Both maps are keyed by Name with the default case-sensitive comparer. ToDictionary in
        /// Init throws if two rows share a name.
        /// </summary>
        private Dictionary<string, PointService> ServiceMap { get; set; }
        private Dictionary<string, PointType> TypeMap { get; set; }
        public IEnumerable<PointType> TypeMaps
        {
            get { return TypeMap.Values; }
        }
        public PointManagent()
        {
            Init();
            LogHelper.Info("Loding point type(" + this.TypeMap.Count + ")");
            LogHelper.Info("Loding point service(" + this.ServiceMap.Count + ")");
        }
        public void Init()
        {
            //3.加载类型表
            string typeSql = "select ID,Name,ifnull(SystemName,''),isSavePointAudit,GotoStr from PointType";
            // Columns are read by position, so the select list must stay in the same order as the
            // i++ sequence. ifnull turns a null SystemName into an empty string, which
            // IsSystemService treats as a user type.
            TypeMap = SqlFactory.Instance.Reader<PointType>(typeSql, (seg, o) =>
            {
                int i = 0;
                o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
                o.Name = SqlFactory.Instance.ConvertString(seg, i++);
                o.SystemName = SqlFactory.Instance.ConvertString(seg, i++);
                o.isSavePointAudit = SqlFactory.Instance.ConvertInt(seg, i++);
                o.GotoStr = SqlFactory.Instance.ConvertString(seg, i++);
            }).ToDictionary(s => s.Name);
            //4.加载服务表
            string serviceSql = "select ID,Name,TypeID,Calculation from PointService";
            ServiceMap = SqlFactory.Instance.Reader<PointService>(serviceSql, (seg, o) =>
            {
                int i = 0;
                o.ID = SqlFactory.Instance.ConvertInt(seg, i++);
                o.Name = SqlFactory.Instance.ConvertString(seg, i++);
                o.TypeID = SqlFactory.Instance.ConvertInt(seg, i++);
                o.Calculation = SqlFactory.Instance.ConvertDecimal(seg, i++);
                // A service whose TypeID matches no loaded type keeps Type null. Insert then
                // starts that service from balance 0 and always writes a PointAudit row for it.
                o.Type = this.TypeMap == null ? null : this.TypeMap.Where(s => s.Value.ID == o.TypeID).Select(s => s.Value).FirstOrDefault();
            }).ToDictionary(s => s.Name);
        }

        /// <summary>
        /// Returns true only when the name is null or empty; callers then stop and return their
        /// neutral value.
        /// </summary>
        private bool HasDangerousContents(string contents)
        {
            bool result = string.IsNullOrEmpty(contents);
            return result;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// For a system type the passed name is ignored and replaced by the type's SystemName, so
        /// every caller shares that single account. For other types a non-empty name is required.
        /// </summary>
        private string GetUserName(string userName, PointService ser)
        {
            if (ser == null)
            {
                throw new Exception("not find service ");
            }
            if (ser.Type != null && ser.Type.IsSystemService)
            {
                userName = ser.Type.SystemName;
            }
            else if (string.IsNullOrEmpty(userName))
            {
                throw new Exception("user name is null");
            }
            return userName;
        }
        /// <summary>
        /// Applies the same rule as the service overload, directly to a type.
        /// </summary>
        private string GetUserName(string userName, PointType pt)
        {
            if (pt == null)
            {
                throw new Exception("not find service type ");
            }
            if (pt.IsSystemService)
            {
                userName = pt.SystemName;
            }
            else if (string.IsNullOrEmpty(userName))
            {
                throw new Exception("user name is null");
            }
            return userName;
        }
        public PointService GetServiceByName(string name)
        {
            // Unknown names return null here, whereas Insert throws for them.
            return ServiceMap.ContainsKey(name) ? ServiceMap[name] : null;
        }
        public PointType GetServiceTypeByName(string name)
        {
            return TypeMap.ContainsKey(name) ? TypeMap[name] : null;
        }


        /// <summary>
        /// 增加账本明细
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="serviceName"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public Tuple<bool, PointType> Insert(string userName, string serviceName, int point)
        {
            bool result = true;
            // An unknown service name throws instead of returning false.
            var service = ServiceMap.ContainsKey(serviceName) ? ServiceMap[serviceName] : null;
            if (service == null)
            {
                throw new Exception("not find service name:" + serviceName);
            }
            userName = GetUserName(userName, service);
            //检查关键词
            if (HasDangerousContents(userName))
            {
                return new Tuple<bool, PointType>(false, null);
            }
            //计算应该赠送的积分
            // A service whose type is not loaded has no Account row to read, so it starts from 0.
            decimal balance = service.Type == null ? 0 : GetBalance(userName, service.Type);
            // The multiplier scales the raw points. With Calculation 1.5 and point 10 the bonus is
            // 15, and a stored balance of 5 becomes 20. With point -10 the bonus is -15 and the
            // balance becomes -10, which is rejected.
            decimal bonus = service.Calculation * point;
            balance += bonus;
            //如果积分相抵后小于0就终止
            if (balance >= 0)
            {
                //加入日志表
                Log(service.ID, service.TypeID, userName, bonus);

                // The bonus is formatted into SQL with the invariant culture's decimal point.
                string sql = string.Empty;
                //是否需要添加明细
                if (service.Type == null || service.Type.isSavePointAudit != 0)
                {
                    //加入积分流水表
                    sql = string.Format(CultureInfo.InvariantCulture, "INSERT INTO PointAudit(ServiceID,TypeID ,AccountID ,Balance ,CreatedOn) VALUES({0},{1},'{2}',{3},'{4}')",
                   service.ID, service.TypeID, EscapeSql(userName), bonus, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // The PointAuditLog write above runs for every accepted change and its result
                    // is not checked. Only this PointAudit insert decides whether the balance gets
                    // updated.
                    result = SqlFactory.Execute(sql);
                }
                else
                {
                    result = true;
                }
                //修改综合积分
                if (result)
                {
                    // Account is updated only, never inserted, so a user without an InitAccount
                    // row gains nothing here and the insert fails.
                    result = UpdateBalance(userName, service, balance);
                }
            }
            else
            {
                // A change that would leave the balance negative writes nothing to any table.
                result = false;
            }
            // The type is returned with the outcome and is null when the service has no loaded
            // type.
            return new Tuple<bool, PointType>(result, service.Type);
        }
        /// <summary>
        /// 增加账本明细
        /// </summary>
        /// <param name="serviceID"></param>
        /// <param name="typeID"></param>
        /// <param name="userName"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private bool Log(int serviceID, int typeID, string userName, decimal point)
        {
            // The amount written is the signed bonus, not the resulting balance. The invariant
            // culture keeps a dot as the decimal separator.
            string sql = string.Format(CultureInfo.InvariantCulture, "INSERT INTO PointAuditLog(ServiceID,TypeID ,AccountID ,Balance ,CreatedOn) VALUES({0},{1},'{2}',{3},'{4}')",
                    serviceID, typeID, EscapeSql(userName), point, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            return SqlFactory.Execute(sql);
        }
        /// <summary>
        /// 从积分明细中累加积分
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="ser">服务</param>
        /// <returns></returns>
        public int GetSum(string userName, PointService ser)
        {
            if (ser == null)
            {
                throw new ArgumentNullException("point service");
            }
            userName = GetUserName(userName, ser);
            //检查关键词
            if (HasDangerousContents(userName))
            {
                return 0;
            }
            // Sums PointAudit by the service's TypeID. Only the escaped name and an integer are
            // formatted in, so no culture is given.
            string sql = string.Format("select SUM(pa.Balance) FROM PointAudit pa WHERE pa.AccountID = '{0}' and TypeID = {1} GROUP BY pa.AccountID", EscapeSql(userName), ser.TypeID);
            // The sum is read as an int. With no matching rows the reader yields nothing and
            // FirstOrDefault gives 0.
            int result = SqlFactory.Instance.Reader<int>(sql, (seg) =>
            {
                return SqlFactory.Instance.ConvertInt(seg, 0);
            }).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// 从积分表中获取积分
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="pt">服务类型</param>
        /// <returns></returns>
        public decimal GetBalance(string userName, PointType pt)
        {
            if (pt == null)
            {
                throw new ArgumentNullException("point service type");
            }
            userName = GetUserName(userName, pt);
            //检查关键词
            if (HasDangerousContents(userName))
            {
                return 0;
            }
            // Reads the stored Balance with its fraction; a missing Account row gives zero.
            string sql = string.Format("select Balance FROM Account pa WHERE AccountID = '{0}' and TypeID = {1} GROUP BY pa.AccountID", EscapeSql(userName), pt.ID);
            decimal result = SqlFactory.Instance.Reader<decimal>(sql, (seg) =>
            {
                return SqlFactory.Instance.ConvertDecimal(seg, 0);
            }).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// 更新总积分
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="ser">服务</param>
        /// <param name="point">积分</param>
        /// <returns></returns>
        public bool UpdateBalance(string userName, PointService ser, decimal point)
        {
            if (ser == null)
            {
                throw new ArgumentNullException("point service");
            }
            userName = GetUserName(userName, ser);
            //检查关键词
            if (HasDangerousContents(userName))
            {
                return false;
            }
            // The value is written as the absolute new balance, not as a delta; Insert passes the
            // already-combined amount.
            string updateSql = string.Format(CultureInfo.InvariantCulture, @"UPDATE  Account
                        SET     Balance = {0} ,
                                UpdateOn = datetime('now', 'localtime')
                        WHERE   AccountID = '{1}'
                                AND TypeID = {2}", point, EscapeSql(userName), ser.TypeID);
            // Returns false when no Account row matches, because Execute reports success only for
            // a positive affected-row count.
            bool result = SqlFactory.Execute(updateSql);
            return result;
        }
        /// <summary>
        /// Recomputes the balance from the ledger, which is only kept for types with a non-zero
        /// isSavePointAudit. For other types it returns false without touching the database.
        /// </summary>
        public bool UpdatePoint(string userName, PointType pt)
        {
            if (pt == null)
            {
                throw new ArgumentNullException("point service type");
            }
            //是否需要添加明细
            if (pt.isSavePointAudit != 0)
            {
                // For a system type the balance recomputed is the one under SystemName.
                userName = GetUserName(userName, pt);
                //检查关键词
                if (HasDangerousContents(userName))
                {
                    return false;
                }
                string safeName = EscapeSql(userName);
                // The subquery yields NULL when the user has no audit rows; ifnull then sets Balance
                // to 0.
                string updateSql = string.Format(@"UPDATE  Account
                        SET     Balance = ifnull(( SELECT  SUM(Balance) sumPoint
                                            FROM    PointAudit
                                            WHERE   AccountID = '{0}'
                                                    AND TypeID = {1}
                                            GROUP BY AccountID ,
                                                    TypeID
                                          ), 0) ,
                                UpdateOn = datetime('now', 'localtime')
                        WHERE   AccountID = '{2}'
                                AND TypeID = {3}", safeName, pt.ID, safeName, pt.ID);
                bool result = SqlFactory.Execute(updateSql);
                return result;
            }
            // A type without an audit ledger has nothing to recompute from.
            return false;
        }

        /// <summary>
        /// With a null name, rebuilds Account rows for every system type under its SystemName. With
        /// a name, rebuilds that user's rows for every non-system type. REPLACE INTO overwrites a
        /// row that clashes on a unique key and otherwise inserts one.
        /// </summary>
        public void InitAccount(string userName)
        {
            bool result = true;
            if (userName == null)
            {
                // Balance is taken from the PointAudit sum for types with isSavePointAudit 1, from
                // the current Account balance for types with 0, and otherwise set to 0. An
                // unaudited balance therefore survives the rebuild.
                string sql = @"replace  INTO Account
                            (
                              TypeID ,
                              AccountID ,
                              Balance ,
                              UpdateOn
                            )
                           SELECT
                           pt.ID,
                           pt.SystemName,
                           ifnull( (
                                       SELECT SUM(Balance) sumPoint
                                         FROM PointAudit
                                        WHERE AccountID = pt.SystemName AND
                                              TypeID = pt.ID AND
                                              pt.isSavePointAudit = 1
                                        GROUP BY AccountID,
                                                 TypeID
                                   ), ifnull( (
                                                  SELECT SUM(Balance) sumPoint
                                                    FROM Account
                                                   WHERE AccountID = pt.SystemName AND
                                                         TypeID = pt.ID AND
                                                         pt.isSavePointAudit = 0
                                                   GROUP BY AccountID,
                                                            TypeID
                                              ), 0) ) Balance,
                           datetime('now', 'localtime')
                      FROM PointType pt
                     WHERE ifnull(pt.SystemName, '') != '';";
                result = SqlFactory.Execute(sql);
            }
            else
            {
                //检查关键词
                if (HasDangerousContents(userName))
                {
                    // A null name took the other branch, so this exit is reached only for an empty
                    // name.
                    return;
                }
                string safeName = EscapeSql(userName);
                // Uses the same balance rule as the system branch, but each row gets the escaped
                // user name and only types with an empty SystemName are included.
                string sql = string.Format(@"replace  INTO Account
                            (
                              TypeID ,
                              AccountID ,
                              Balance ,
                              UpdateOn
                            )
                       SELECT pt.ID,
                       '{0}',
                       ifnull( (
                                   SELECT SUM(Balance) sumPoint
                                     FROM PointAudit
                                    WHERE AccountID = '{1}' AND
                                          TypeID = pt.ID AND
                                          pt.isSavePointAudit = 1
                                    GROUP BY AccountID,
                                             TypeID
                               ), ifnull( (
                                              SELECT SUM(Balance) sumPoint
                                                FROM Account
                                               WHERE AccountID = '{2}' AND
                                                     TypeID = pt.ID AND
                                                     pt.isSavePointAudit = 0
                                               GROUP BY AccountID,
                                                        TypeID
                                          ), 0) ) Balance,
                       datetime('now', 'localtime')
                  FROM PointType pt
                 WHERE ifnull(pt.SystemName, '') = '';", safeName, safeName, safeName);
                result = SqlFactory.Execute(sql);
            }
        }
    }
}
