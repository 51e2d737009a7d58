-- EventTests (attributes, login, recalculation, attacks): rows keyed 44xx / named g4_
-- $ut_set 14401 jumps to this label; 14402 is the attribute a worn item carries
INSERT INTO AttributeEventDetail (id, Event) VALUES (4401, 'g4_@ut_event'), (4402, 'g4_@worn_event');
-- Working-record slots: AttributePositionEnum value e at byte offset 4 * e
INSERT INTO AttributePositions (id, eType, attroffset, currentAttrOffset, dataType) VALUES
  (4401, 4, 16, 16, 4),   -- Human_AC
  (4402, 8, 32, 32, 4),   -- Human_DC
  (4403, 10, 40, 40, 4),  -- Human_MC
  (4404, 12, 48, 48, 4);  -- Human_SC
-- Items (zero-based index): 4400 worn item, 4410 inlay, 4420 second worn item
INSERT INTO AttributeIdxDetail (ID, Type, Value, ValueType) VALUES
  (4400, 4, 10, 0), (4400, 4, 50, 1), (4400, 14402, 1, 0),
  (4410, 8, 7, 0),
  (4420, 8, 3, 0);
-- Custom slots: ValueIndex 8 -> MC, 9 -> SC, 7 -> SC (7 is below the custom range)
INSERT INTO AttributeCustomMap (id, MapID) VALUES (10, 8), (12, 9), (12, 7);
-- Monsters and bosses
INSERT INTO MonsterAttribute (monName, type, attrType, valueType, value) VALUES ('g4_mon', 0, 1004, 0, 30);
INSERT INTO BossAttributes (name) VALUES ('g4_boss');
