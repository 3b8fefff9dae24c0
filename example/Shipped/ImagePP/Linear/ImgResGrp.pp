<Gain>
Value <45>
