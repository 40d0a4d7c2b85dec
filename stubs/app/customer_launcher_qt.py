# Stand-in for the bundle's Qt app: reports the arguments, working directory and variables it was given.
import os
import sys

for arg in sys.argv[1:]:
    print("arg: " + arg)
print("cwd: " + os.getcwd())
for name in ("OPERATIONAL_BASE", "OPERATIONAL_OUTPUT_DIR", "OPERATIONAL_BUNDLE_ROOT",
             "OPERATIONAL_CONFIG_PATH", "PYTHONDONTWRITEBYTECODE"):
    print(name + "=" + os.environ.get(name, ""))
