-- Stand-in for the ERP's database: the tables and columns that 003's and 005's SQL names, in their
-- plainest form, with a little sample data for March 2025.

-- CFD and CFDI (003)
CREATE TABLE Cliente (Sys_PK INT PRIMARY KEY, NombreFiscal VARCHAR(100), RFC VARCHAR(13));
CREATE TABLE BlockDocumentos (Sys_PK INT PRIMARY KEY, Serie VARCHAR(10));
CREATE TABLE Comprobante (Sys_PK INT PRIMARY KEY, Folio INT, FechaHora DATETIME, Cliente INT, Block INT, Status INT, Documento INT);
CREATE TABLE ut_CFD (Sys_PK INT PRIMARY KEY, uf_Tipo INT, uf_IVenta INT, uf_FolioSAT VARCHAR(36) NULL,
  uf_CanceladoSAT INT NOT NULL DEFAULT 0, uf_Presentacion TEXT NULL);
CREATE TABLE ut_CFDBitacora (Sys_PK INT PRIMARY KEY, uf_CFD INT, uf_Reportado INT);

INSERT INTO Cliente VALUES (1, 'Comercial del Norte SA de CV', 'CNO990101AB1'), (2, 'Juan Pérez López', 'PELJ800101XY2');
INSERT INTO BlockDocumentos VALUES (1, 'A'), (2, 'B');
INSERT INTO Comprobante VALUES
  (1, 41, '2025-03-05 10:00:00', 1, 1, 1, 1),
  (2, 42, '2025-03-10 11:00:00', 2, 1, 2, 1),
  (3, 7, '2025-03-12 09:30:00', 1, 2, 1, 1),
  (4, 8, '2025-03-15 16:45:00', 2, 2, 1, 1),
  (5, 9, '2025-03-20 12:00:00', 1, 2, 99, 1),
  (6, 43, '2025-04-02 10:00:00', 1, 1, 1, 1);
-- 1 and 2 are CFD 2.0, 1 in a monthly report; 3 is an unstamped CFDI, 4 a stamped one, 5 a cancelled one.
INSERT INTO ut_CFD VALUES
  (1, 2, 1, NULL, 0, '<vista/>'),
  (2, 2, 2, NULL, 0, '<vista/>'),
  (3, 3, 3, NULL, 0, '<vista/>'),
  (4, 3, 4, '6F1A3C2E-8B7D-4E0F-9A1B-2C3D4E5F6A7B', 0, '<vista/>'),
  (5, 3, 5, '0B9C8D7E-6F5A-4B3C-2D1E-0F9A8B7C6D5E', 1, '<vista/>'),
  (6, 2, 6, NULL, 0, NULL);
INSERT INTO ut_CFDBitacora VALUES (1, 1, 1), (2, 2, 0);

-- Expenses and purchases for the DIOT (005)
CREATE TABLE Pais (Sys_PK INT PRIMARY KEY, Codigo VARCHAR(3));
CREATE TABLE EdoProv (Sys_PK INT PRIMARY KEY, IPais INT);
CREATE TABLE Ciudad (Sys_PK INT PRIMARY KEY, Estado INT);
CREATE TABLE Domicilio (Sys_PK INT PRIMARY KEY, ICiudad INT);
CREATE TABLE Proveedor (Sys_PK INT PRIMARY KEY, RFC VARCHAR(20), Nombre VARCHAR(100), Domicilio1 INT);
CREATE TABLE TipoOperacion (Sys_PK INT PRIMARY KEY, ID VARCHAR(2));
CREATE TABLE cfgImpuesto (Sys_PK INT PRIMARY KEY, I1Compra VARCHAR(20));
CREATE TABLE MovCaja (Sys_PK INT PRIMARY KEY, Fecha DATETIME, Efectivo DECIMAL(18,4));
CREATE TABLE MovCuenta (Sys_PK INT PRIMARY KEY, Fecha DATETIME, Egreso DECIMAL(18,4));
CREATE TABLE ut_Gasto (Sys_PK INT PRIMARY KEY, Total DECIMAL(18,4), IMovCaja INT NULL, IMovChequera INT NULL,
  StatusAdministrativo INT, TipoOperacion INT, IProveedor INT);
CREATE TABLE Compra (Sys_PK INT PRIMARY KEY, Subtotal DECIMAL(18,4), Impuesto1 DECIMAL(18,4), Impuesto2 DECIMAL(18,4),
  Impuesto3 DECIMAL(18,4), Impuesto4 DECIMAL(18,4), Descuento1 DECIMAL(18,4), Descuento2 DECIMAL(18,4), IMovCaja INT NULL,
  IMovChequera INT NULL, StatusAdministrativo INT, IProveedor INT, AplicadoA INT NULL, FormaPago INT NULL);
CREATE TABLE DCxP (Sys_PK INT PRIMARY KEY, uf_IGasto INT NULL, ICompra INT NULL, Documento INT);
CREATE TABLE AplCxP (Sys_PK INT PRIMARY KEY, Fecha DATETIME, Importe DECIMAL(18,4), AplicadoA INT, FK_DCxP_AplicadoA INT);
CREATE TABLE ut_diot (Sys_PK INT PRIMARY KEY, IGasto INT NULL, ICompra INT NULL, RetIVA DECIMAL(18,4), Importado BOOL);
CREATE TABLE DDiot (Sys_PK INT PRIMARY KEY, FK_Diot INT, Importe DECIMAL(18,4), TImpuesto INT, TasaIVA INT, Descuento DECIMAL(18,4));

-- Mexico is country 001; TImpuesto 1 is IVA (TasaIVA 1 is 16 %, 2 is 11 %, read from I1Compra), 2 is 0 %, 3 exempt.
INSERT INTO Pais VALUES (1, '001'), (2, '002');
INSERT INTO EdoProv VALUES (1, 1), (2, 2);
INSERT INTO Ciudad VALUES (1, 1), (2, 2);
INSERT INTO Domicilio VALUES (1, 1), (2, 2);
INSERT INTO Proveedor VALUES
  (1, 'PCE010101AB1', 'Papelería del Centro', 1),
  (2, 'SFR020202CD2', 'Servicios Fronterizos', 1),
  (3, 'US-998877', 'Global Supplies Inc', 2),
  (4, '', 'Proveedor sin RFC', 1);
INSERT INTO TipoOperacion VALUES (1, '85'), (2, '03');
INSERT INTO cfgImpuesto VALUES (1, '016,011');

-- Expenses: 1 in cash, 2 by bank (half paid), 3 through accounts payable (half paid), 4 cancelled
-- (StatusAdministrativo 99), 5 from a supplier without RFC, 6 in April.
INSERT INTO MovCaja VALUES (1, '2025-03-03', -1160), (2, '2025-03-08', -500), (3, '2025-03-09', -300),
  (4, '2025-04-01', -1160), (5, '2025-03-21', -2320);
INSERT INTO MovCuenta VALUES (1, '2025-03-11', 555), (2, '2025-03-25', 1000);
INSERT INTO ut_Gasto VALUES
  (1, 1160, 1, NULL, 1, 1, 1),
  (2, 1110, NULL, 1, 1, 2, 2),
  (3, 1160, NULL, NULL, 1, 1, 1),
  (4, 500, 2, NULL, 99, 1, 1),
  (5, 300, 3, NULL, 1, 1, 4),
  (6, 1160, 4, NULL, 1, 1, 1);
-- Purchases: 1 imported in cash, 2 at 0 % by bank, 3 through accounts payable (half paid).
INSERT INTO Compra VALUES
  (1, 2000, 320, 0, 0, 0, 0, 0, 5, NULL, 1, 3, NULL, NULL),
  (2, 1000, 0, 0, 0, 0, 0, 0, NULL, 2, 1, 1, NULL, NULL),
  (3, 2000, 320, 0, 0, 0, 0, 0, NULL, NULL, 1, 2, NULL, NULL);
INSERT INTO DCxP VALUES (1, 3, NULL, 1), (2, NULL, 3, 1), (3, NULL, NULL, 18);
INSERT INTO AplCxP VALUES (1, '2025-03-15', 580, 1, 3), (2, '2025-03-28', 1160, 2, 3);
INSERT INTO ut_diot VALUES
  (1, 1, NULL, 0, 0), (2, 2, NULL, 20, 0), (3, 3, NULL, 0, 0), (4, 4, NULL, 0, 0), (5, 5, NULL, 0, 0), (6, 6, NULL, 0, 0),
  (7, NULL, 1, 0, 1), (8, NULL, 2, 0, 0), (9, NULL, 3, 0, 0);
INSERT INTO DDiot VALUES
  (1, 1, 1000, 1, 1, 0), (2, 1, 200, 3, 1, 0),
  (3, 2, 1000, 1, 2, 100),
  (4, 3, 1000, 1, 1, 0),
  (5, 4, 500, 1, 1, 0),
  (6, 5, 300, 1, 1, 0),
  (7, 6, 1000, 1, 1, 0),
  (8, 7, 2000, 1, 1, 0), (9, 7, 300, 2, 1, 0),
  (10, 8, 1000, 2, 1, 0),
  (11, 9, 2000, 1, 1, 0);
