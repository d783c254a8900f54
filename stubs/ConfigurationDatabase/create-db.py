# Stand-in for the host service's configuration database: creates it as a SQLite file from schema.sql.
# Usage: python3 create-db.py PATH/TO/host.db   (an existing file is replaced)
import os, sqlite3, sys

path = sys.argv[1]
if os.path.exists(path):
    os.remove(path)
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "schema.sql")) as schema:
    connection = sqlite3.connect(path)
    connection.executescript(schema.read())
    connection.close()
