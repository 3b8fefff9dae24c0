<Depth>
Value <16>
