# Stand-in for the Bravivio AI package.
