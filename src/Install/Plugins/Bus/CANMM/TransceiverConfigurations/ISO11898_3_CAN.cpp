/* ISO11898_3_CAN: C module of the on-board ISO 11898-3 fault-tolerant CAN transceiver. */
#include "ISO11898_3_CAN.h"
