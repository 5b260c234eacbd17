# Stand-in for the Bravivio AI launcher (run_bravivio.py [--gui]); the product itself is not part of this project.
import sys; print("Bravivio AI launcher (stand-in) started with", sys.argv[1:])
