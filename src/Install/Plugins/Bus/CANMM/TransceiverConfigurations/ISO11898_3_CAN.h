/* ISO11898_3_CAN: C module of the on-board ISO 11898-3 fault-tolerant CAN transceiver. */
#ifndef ISO11898_3_CAN_H
#define ISO11898_3_CAN_H

#endif
