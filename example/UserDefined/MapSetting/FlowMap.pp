<Flow>
  Gain < 12 >

<Flow_Mcfi>
  Gain < 20 >
