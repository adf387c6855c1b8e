-- A small catalogue for kiosk 1001 (and one production for kiosk 2002). Dates are computed when
-- the catalogue is built: production 102 ends this Sunday, 101 on Wednesday next week, 601 is
-- open ended, 801 is off sale already.
INSERT INTO Categories VALUES ('1', 1, 'Concerts'), ('2', 2, 'Sports'), ('3', 3, 'Theater'), ('4', 4, 'Entertainment'), ('5', 5, 'Movies');

INSERT INTO Events VALUES
 ('1', 1, 'Rock Night', 1, 'Two nights of loud guitars', 35, 60, 1, 'Rock Night'),
 ('2', 2, 'City FC vs Harbour United', 2, NULL, 20, 80, 0, 'City FC vs Harbour United'),
 ('3', 3, 'The Tempest', 3, 'Shakespeare on the river', 30, 90, 1, 'Tempest'),
 ('4', 4, 'Grand Magic Show', 4, NULL, 15, 25, 0, 'Magic Show'),
 ('5', 5, 'Space Saga', 5, 'Premiere screening', 12, 12, 0, 'Space Saga'),
 ('6', 6, 'Jazz Brunch', 1, 'Every Sunday', 25, 25, 0, 'Jazz Brunch'),
 ('7', 7, 'Winter Gala', 4, 'Coming soon', NULL, NULL, 0, 'Winter Gala'),
 ('8', 8, 'Summer Fair', 4, NULL, 5, 5, 0, 'Summer Fair'),
 ('9', 9, 'Harbour Regatta', 2, NULL, 10, 10, 0, 'Harbour Regatta');

INSERT INTO Productions VALUES
 ('101', 101, 1, 1, 11, datetime('now', '-30 days'), datetime('now', '+60 days'), 1, 0, 35, 60, 8, NULL, 'Night two',
  datetime('now', 'localtime', '+1 day', 'weekday 1', 'start of day', '+2 days', '+19 hours'), datetime('now', 'localtime', '+1 day', 'weekday 1', 'start of day', '+2 days', '+22 hours'),
  datetime('now', '+1 day', 'weekday 1', 'start of day', '+2 days', '+19 hours'), datetime('now', '+1 day', 'weekday 1', 'start of day', '+2 days', '+22 hours')),
 ('102', 102, 1, 1, 11, datetime('now', '-10 days'), datetime('now', '+60 days'), 1, 0, 35, 50, 8, NULL, 'Night one',
  datetime('now', 'localtime', 'weekday 0', 'start of day', '+15 hours'), datetime('now', 'localtime', 'weekday 0', 'start of day', '+18 hours'),
  datetime('now', 'weekday 0', 'start of day', '+15 hours'), datetime('now', 'weekday 0', 'start of day', '+18 hours')),
 ('201', 201, 1, 2, 12, datetime('now', '-5 days'), datetime('now', '+60 days'), 1, 0, 20, 80, 6, NULL, NULL,
  datetime('now', 'localtime', '+20 days', 'start of day', '+14 hours'), datetime('now', 'localtime', '+20 days', 'start of day', '+16 hours'),
  datetime('now', '+20 days', 'start of day', '+14 hours'), datetime('now', '+20 days', 'start of day', '+16 hours')),
 ('301', 301, 1, 3, 13, datetime('now', '-40 days'), datetime('now', '+60 days'), 2, 0, 30, 90, 6, 7, NULL,
  datetime('now', 'localtime', '+25 days', 'start of day', '+19 hours'), datetime('now', 'localtime', '+25 days', 'start of day', '+22 hours'),
  datetime('now', '+25 days', 'start of day', '+19 hours'), datetime('now', '+25 days', 'start of day', '+22 hours')),
 ('401', 401, 3, 4, 13, datetime('now', '-2 days'), datetime('now', '+60 days'), 1, 1, 15, 25, 10, NULL, NULL,
  datetime('now', 'localtime', '+15 days', 'start of day', '+18 hours'), datetime('now', 'localtime', '+15 days', 'start of day', '+20 hours'),
  datetime('now', '+15 days', 'start of day', '+18 hours'), datetime('now', '+15 days', 'start of day', '+20 hours')),
 ('501', 501, 1, 5, 12, datetime('now', '-1 days'), datetime('now', '+60 days'), 3, 0, 12, 12, 10, NULL, NULL,
  datetime('now', 'localtime', '+40 days', 'start of day', '+20 hours'), datetime('now', 'localtime', '+40 days', 'start of day', '+22 hours'),
  datetime('now', '+40 days', 'start of day', '+20 hours'), datetime('now', '+40 days', 'start of day', '+22 hours')),
 ('601', 601, 2, 6, 11, datetime('now', '-60 days'), datetime('now', '+90 days'), 1, 1, 25, 25, 4, NULL, 'Open date', NULL, NULL, NULL, NULL),
 ('801', 801, 1, 8, 11, datetime('now', '-90 days'), datetime('now', '-1 days'), 1, 0, 5, 5, 10, NULL, NULL,
  datetime('now', 'localtime', '-2 days'), datetime('now', 'localtime', '-2 days', '+4 hours'), datetime('now', '-2 days'), datetime('now', '-2 days', '+4 hours')),
 ('901', 901, 1, 9, 12, datetime('now', '-5 days'), datetime('now', '+60 days'), 1, 0, 10, 10, 10, NULL, NULL,
  datetime('now', 'localtime', '+9 days'), datetime('now', 'localtime', '+9 days', '+3 hours'), datetime('now', '+9 days'), datetime('now', '+9 days', '+3 hours'));

INSERT INTO Venues VALUES
 ('11', 11, 'Riverside Arena', '1 River Road', NULL, 'Springfield', 'IL', '62701', 'US', 'Doors open an hour early', 'Central Standard Time', '555-0101', 1, 'Lifts at every entrance', 'Lot A'),
 ('12', 12, 'Northfield Stadium', '200 North Avenue', 'Gate 4', 'Springfield', 'IL', '62702', 'US', NULL, 'Central Standard Time', '555-0102', 1, 'Accessible seating in every block', 'Lots B and C'),
 ('13', 13, 'Old Town Theatre', '7 Market Square', NULL, 'Springfield', 'IL', '62703', 'US', NULL, 'Central Standard Time', '555-0103', 0, 'Stairs to the balcony', 'Street parking'),
 ('14', 14, 'Annex Hall', '9 Market Square', NULL, 'Springfield', 'IL', '62703', 'US', NULL, 'Central Standard Time', '555-0104', 1, NULL, 'Street parking');

INSERT INTO ProductionVenues VALUES ('301', 301, 13, 14);

INSERT INTO KioskProductions VALUES
 ('1001-101', 1001, 101), ('1001-102', 1001, 102), ('1001-201', 1001, 201), ('1001-301', 1001, 301),
 ('1001-401', 1001, 401), ('1001-501', 1001, 501), ('1001-601', 1001, 601), ('1001-801', 1001, 801),
 ('2002-901', 2002, 901);

INSERT INTO PriceCodeType VALUES ('1', 1, 'Adult'), ('2', 2, 'Child'), ('3', 3, 'Senior');

INSERT INTO PriceCodes VALUES
 ('101-1', 101, 1, 'Standing', 35, 60), ('101-2', 101, 2, 'Under 12', 20, 30),
 ('201-1', 201, 1, NULL, 20, 80), ('301-1', 301, 1, NULL, 30, 90), ('301-3', 301, 3, '65 and over', 25, 70),
 ('501-1', 501, 1, NULL, 12, 12), ('901-1', 901, 1, NULL, 10, 10);

INSERT INTO ImageInfo VALUES
 ('e1', 'e1.png', 'http://images.invalid/e1.png', 1, 1, 1),
 ('e3', 'e3.png', 'http://images.invalid/e3.png', 1, 3, 1),
 ('e7', 'e7.png', 'http://images.invalid/e7.png', 1, 7, 1),
 ('e9', 'e9.png', 'http://images.invalid/e9.png', 1, 9, 1),
 ('p101', 'p101.png', 'http://images.invalid/p101.png', 2, 101, 2),
 ('v11', 'v11.png', 'http://images.invalid/v11.png', 3, 11, 3);
