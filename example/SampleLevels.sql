-- Sample rows for the example host: a time segment and two access levels, one without a segment.
insert into acc_timeseg (timeseg_name) values ('Office hours');
insert into acc_levelset (level_name, level_timeseg_id, status) values ('Lab', 1, 0);
insert into acc_levelset (level_name, level_timeseg_id, status) values ('Night shift', 9, 0);
