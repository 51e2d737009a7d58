-- AccountTests: points, treasure box
-- Point types: gold is audited and has a label, silver is not audited, the system type books under g3_bank
INSERT INTO PointType (ID, Name, SystemName, isSavePointAudit, GotoStr) VALUES (301, 'g3_gold', NULL, 1, 'g3_gold_changed');
INSERT INTO PointType (ID, Name, SystemName, isSavePointAudit, GotoStr) VALUES (302, 'g3_silver', NULL, 0, NULL);
INSERT INTO PointType (ID, Name, SystemName, isSavePointAudit, GotoStr) VALUES (303, 'g3_sys', 'g3_bank', 1, NULL);
INSERT INTO PointService (ID, Name, TypeID, Calculation) VALUES (301, 'g3_buy', 301, 1);
INSERT INTO PointService (ID, Name, TypeID, Calculation) VALUES (302, 'g3_double', 301, 2);
INSERT INTO PointService (ID, Name, TypeID, Calculation) VALUES (303, 'g3_half', 302, 0.5);
INSERT INTO PointService (ID, Name, TypeID, Calculation) VALUES (304, 'g3_tax', 303, 1);
INSERT INTO PointService (ID, Name, TypeID, Calculation) VALUES (305, 'g3_gold_half', 301, 0.5);
-- g3_old: an audit sum of 12 gold (its Account row says 0) and 4 silver kept in Account only
INSERT INTO Account (TypeID, AccountID, Balance) VALUES (301, 'g3_old', 0);
INSERT INTO Account (TypeID, AccountID, Balance) VALUES (302, 'g3_old', 4);
INSERT INTO PointAudit (ServiceID, TypeID, AccountID, Balance) VALUES (301, 301, 'g3_old', 5);
INSERT INTO PointAudit (ServiceID, TypeID, AccountID, Balance) VALUES (301, 301, 'g3_old', 7);
-- g3_stale: Account says 1 gold, the audit rows sum to 9
INSERT INTO Account (TypeID, AccountID, Balance) VALUES (301, 'g3_stale', 1);
INSERT INTO Account (TypeID, AccountID, Balance) VALUES (302, 'g3_stale', 6);
INSERT INTO PointAudit (ServiceID, TypeID, AccountID, Balance) VALUES (301, 301, 'g3_stale', 9);
-- the system account's audit rows sum to 50
INSERT INTO PointAudit (ServiceID, TypeID, AccountID, Balance) VALUES (304, 303, 'g3_bank', 50);

-- Treasure box 3001: type 1 always wins the sword; type 2 wins the ring only with luck, else counts
-- failures and gives the stone at the second one
INSERT INTO stditems (idx, name) VALUES (30001, 'g3_sword');
INSERT INTO stditems (idx, name) VALUES (30002, 'g3_ring');
INSERT INTO stditems (idx, name) VALUES (30003, 'g3_stone');
INSERT INTO treasureBox (idx, type, srcIdx, count, probability, luck, fail, sort) VALUES (3001, 1, 30001, 1, 100, 0, 0, 1);
INSERT INTO treasureBox (idx, type, srcIdx, count, probability, luck, fail, sort) VALUES (3001, 2, 30002, 2, 0, 1, 0, 1);
INSERT INTO treasureBox (idx, type, srcIdx, count, probability, luck, fail, sort) VALUES (3001, 2, 30003, 3, 0, 0, 2, 2);

-- Auto value g3g of player g3auto, kept in sv_values
INSERT INTO sv_values (userName, type, key, value) VALUES ('g3auto', 'g3gold', 'g3g', '40');
