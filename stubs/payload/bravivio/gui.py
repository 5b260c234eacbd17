# Stand-in for the Bravivio AI window.
