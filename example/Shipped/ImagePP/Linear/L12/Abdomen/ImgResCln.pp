<Gain>
Value <50>
