-- The table Robotsdb stores robots.txt files in; GetAll reads the columns in this order.
CREATE TABLE IF NOT EXISTS Cache (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    url TEXT,
    file TEXT,
    date TEXT
);
