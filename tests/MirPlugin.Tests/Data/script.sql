-- Script commands: resources for $eachSQL and $randomSQL (id, weight, value)
INSERT INTO ResourceCache (Key, Resource, Len) VALUES ('g2_each', 'select ''x'', ''1'' union all select ''y'', ''2''', 2);
INSERT INTO ResourceCache (Key, Resource, Len) VALUES ('g2_rand', 'select 1, 1, ''a'' union all select 2, 3, ''b''', 3);
INSERT INTO ResourceCache (Key, Resource, Len) VALUES ('g2_rand_short', 'select 1, 1', 2);
