-- SqlTests: data the g1_ resources read, and the resources themselves.
-- A resource's text is a format template ({0}, {1}: the script's parameters); an '_' in it reads
-- as a space when queried, '&amp' as '_'.
CREATE TABLE g1items (name TEXT, qty INT);
INSERT INTO g1items VALUES ('axe', 1), ('Bow', 2);
CREATE TABLE g1log (msg TEXT);

INSERT INTO ResourceCache (Key, Resource, File, Cache, Len) VALUES
  ('g1_add', 'select {0}+{1}', NULL, 0, 1),
  ('g1_val', 'select ''{0}''', NULL, 0, 1),
  ('g1_list', 'select name,qty from g1items order by qty', NULL, 0, 2),
  ('g1_name', 'select name from g1items where qty={0}', NULL, 0, 1),
  ('g1_log', 'insert into g1log(msg) values(''{0}'')', NULL, 0, 0),
  ('g1_unlog', 'delete from g1log where msg=''{0}''', NULL, 0, 0),
  ('g1_count', 'select count(*) from g1log', NULL, 0, 1),
  ('g1_countc', 'select count(msg) from g1log', NULL, 1, 1),
  ('g1_svsum', 'select sum(value) from sv&ampvalues where userName=''{0}'' and type=''{1}''', NULL, 0, 1),
  ('g1_file', 'select 1', 'g1_file.sql', 0, 1),
  ('g1_nofile', 'select 7', 'g1_none.sql', 0, 1);
