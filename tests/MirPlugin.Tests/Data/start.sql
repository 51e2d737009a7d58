-- Start and stop: a resource for the plug-in's own command
INSERT INTO ResourceCache (Key, Resource, Len) VALUES ('start_one', 'select 1', 1);
