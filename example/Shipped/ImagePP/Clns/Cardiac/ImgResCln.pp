<Gain>
Value <60>
