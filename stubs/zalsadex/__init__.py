"""Stand-in for the zalsadex package that examU calls through Python.cs.

The maker's compiler is not available, so this package only does what the editor needs from it:
zalsadex.compiler.main() writes a preview page, a Moodle XML quiz and the log. Copy this folder
into <python>/Lib/site-packages as "zalsadex".
"""
