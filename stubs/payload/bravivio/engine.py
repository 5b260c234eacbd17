# Stand-in for the Bravivio AI local model engine.
