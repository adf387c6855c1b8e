-- The ticket catalogue (tickets-profile.data) that the back end delivers to a kiosk. Every table
-- starts with the text column Key, which names the row; the ticket data service drops it from
-- the rows it reads. Types are VistaDB's: BIGINT/INT/SMALLINT ids, DECIMAL money, DATETIME, BIT.
CREATE TABLE Categories ([Key] NVARCHAR(20), category_id INT, category_name NVARCHAR(50));
CREATE TABLE Events ([Key] NVARCHAR(20), event_id BIGINT, event_name NVARCHAR(100), primary_category_id INT,
    short_note NVARCHAR(200), min_price DECIMAL(10,2), max_price DECIMAL(10,2), featured INT, sort_name NVARCHAR(100));
-- production_type_id: 1 dated, 2 open ended, 3 void; rb_*_utc: when the kiosk sells it.
CREATE TABLE Productions ([Key] NVARCHAR(20), production_id BIGINT, production_type_id INT, event_id BIGINT,
    venue_id BIGINT, rb_onsale_utc DATETIME, rb_offsale_utc DATETIME, content_rating_type_id SMALLINT,
    has_ga_groups BIT, min_price DECIMAL(10,2), max_price DECIMAL(10,2), ticket_limit SMALLINT,
    secondary_event_id BIGINT, short_note NVARCHAR(200),
    production_start_date_time_local DATETIME, production_end_date_time_local DATETIME,
    production_start_date_time_utc DATETIME, production_end_date_time_utc DATETIME);
CREATE TABLE Venues ([Key] NVARCHAR(20), venue_id BIGINT, venue_name NVARCHAR(100), address1 NVARCHAR(100),
    address2 NVARCHAR(100), city NVARCHAR(50), state NVARCHAR(20), zip NVARCHAR(10), country NVARCHAR(20),
    long_note NVARCHAR(400), timezone_name NVARCHAR(50), phone_number NVARCHAR(20), accessible BIT,
    accessibility_information NVARCHAR(200), parking_information NVARCHAR(200));
CREATE TABLE ProductionVenues ([Key] NVARCHAR(20), production_id BIGINT, venue_id BIGINT, alternate_venue_id BIGINT);
CREATE TABLE KioskProductions ([Key] NVARCHAR(20), kiosk_id BIGINT, production_id BIGINT);
CREATE TABLE PriceCodeType ([Key] NVARCHAR(20), price_code_id BIGINT, price_code_name NVARCHAR(50));
CREATE TABLE PriceCodes ([Key] NVARCHAR(20), production_id BIGINT, price_code_id INT, price_code_short_note NVARCHAR(100),
    min_supplier_price_per_ticket DECIMAL(10,2), max_supplier_price_per_ticket DECIMAL(10,2));
-- owner_type_id: 1 event, 2 production, 3 venue; hash: the image's file name in tickets-images.zip.
CREATE TABLE ImageInfo ([Key] NVARCHAR(20), hash NVARCHAR(64), image_url NVARCHAR(200), owner_type_id INT,
    owner_id BIGINT, sub_type_id INT);
